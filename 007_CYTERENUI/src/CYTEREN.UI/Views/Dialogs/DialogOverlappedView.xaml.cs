using System.Windows;

namespace CYTEREN.UI.Views.Dialogs;

/// <summary>
///    Dialog that is presented when multiple dialogs overlap.
/// </summary>
public partial class DialogOverlappedView : Window
{
   #region Constructors

   /// <summary>
   ///    Initializes a new instance of the <see cref="DialogOverlappedView" /> class.
   /// </summary>
   public DialogOverlappedView()
      : base()
   {
      // Only loads the layout from XAML. This window has no other code-behind.
      this.InitializeComponent();
   }

   #endregion
}
