/*
 * Code-behind for the queue query action view; it only loads the XAML layout and adds no code-side
 * bindings or activation logic.
 */
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
/// Interaction logic for QueueQueryActionView.xaml
/// </summary>
public partial class QueueQueryActionView
    : ReactiveUI.ReactiveUserControl<QueueQueryActionViewModel>
{
    public QueueQueryActionView()
    {
        InitializeComponent();
    }
}
