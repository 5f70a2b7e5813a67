using System.Windows;

namespace CYTEREN.UI.Views.Dialogs;

/// <summary>
///    Interaction logic for DialogView.xaml
/// </summary>
public partial class DialogView : Window
{
   #region Constructors

   /// <summary>
   ///    Initializes a new instance of the <see cref="DialogView" /> class.
   /// </summary>
   public DialogView()
      : base()
   {
      // Only loads the layout from XAML. This window has no other code-behind.
      this.InitializeComponent();
   }

   #endregion
}
