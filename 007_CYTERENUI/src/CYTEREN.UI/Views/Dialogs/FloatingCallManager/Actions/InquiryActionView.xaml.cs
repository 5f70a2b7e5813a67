/*
 * Code-behind for the inquiry action view; it only loads the XAML layout and adds no code-side
 * bindings or activation logic.
 */
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Inquiry;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
/// Interaction logic for InquiryActionView.xaml
/// </summary>
public partial class InquiryActionView : ReactiveUI.ReactiveUserControl<InquiryActionViewModel>
{
    public InquiryActionView()
    {
        InitializeComponent();
    }
}
