using System.Windows;

namespace CYTEREN.UI.Views.Dialogs;

/// <summary>
///    Dialog that is presented when multiple dialogs overlap.
/// </summary>
public partial class DialogOverlappedCloseView : Window
{
   #region Constructors

   /// <summary>
   ///    Initializes a new instance of the <see cref="DialogOverlappedCloseView" /> class.
   /// </summary>
   public DialogOverlappedCloseView()
      : base()
   {
      // Loads the XAML markup; named elements stay null until this has run.
      this.InitializeComponent();
   }

   #endregion
}
