using System.Windows;

namespace CYTEREN.UI.Views.Dialogs;

/// <summary>
///    Interaction logic for DialogCloseView.xaml
/// </summary>
public partial class DialogCloseView : Window
{
   #region Constructors

   /// <summary>
   ///    Initializes a new instance of the <see cref="DialogCloseView" /> class.
   /// </summary>
   public DialogCloseView()
      : base()
   {
      // Only loads the layout from XAML. This window has no other code-behind.
      this.InitializeComponent();
   }

   #endregion
}
