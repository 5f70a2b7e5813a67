/*
 * Shows a queue widget with a title, an error border, a login/logout toggle for the queue's group,
 * and hosts for the statistics, agents and calls sections, each given its own child view model.
 * All bindings and the click subscription are created on activation and disposed together on
 * deactivation. Clicks are sent to the group's toggle command. The checkbox's label and checked
 * state then follow only the group's IsLoggedOn value.
 */
using JetBrains.Annotations;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.Queue;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.Queue;

/// <summary>
///     Interaction logic for <see cref="QueueView" />.
/// </summary>
[UsedImplicitly]
public partial class QueueView : ReactiveUserControl<QueueViewModel>
{
    /// <summary>
    ///     Initializes a new instance of <see cref="QueueView"/> class.
    /// </summary>
    public QueueView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Each click becomes a Unit value that invokes GroupViewModel.CommandToggleGroupLogOn.
            // The checkbox never writes state itself; its display comes back only through the
            // IsLoggedOn bindings below.
            _ = CheckBoxLoginLogoutGroup.Events()
                .Click.Select(e =>
                {
                    // mark the event as handled, so the CheckBox's internal mechanism doesn't screw with our designed state logic
                    e.Handled = true;

                    return Unit.Default;
                })
                .InvokeCommand(ViewModel, x => x.GroupViewModel.CommandToggleGroupLogOn)
                .DisposeWith(disposable);

            _ = this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);

            // A true ErrorOccured shows the error border; false hides it.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.ErrorOccured, view => view.BorderError.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // The label names the action available now: logged on shows CommonLogout, logged off
            // shows CommonLogin.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.GroupViewModel.IsLoggedOn, view => view.CheckBoxLoginLogoutGroup.Content, isLoggedOn => isLoggedOn ? LocalizationResource.CommonLogout : LocalizationResource.CommonLogin)
                .DisposeWith(disposable);

            // Bound to the same IsLoggedOn as the label, so the check mark and the text always
            // agree.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.GroupViewModel.IsLoggedOn, view => view.CheckBoxLoginLogoutGroup.IsChecked)
                .DisposeWith(disposable);

            // Each section host receives its child view model one way; nothing flows back from
            // these controls.
            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueStatisticsViewModel, view => view.ContentControlStatistics.ViewModel)
                .DisposeWith(disposable);

            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueAgentsViewModel, view => view.ContentControlAgents.ViewModel)
                .DisposeWith(disposable);

            _ = this.OneWayBind(ViewModel, viewModel => viewModel.QueueCallsViewModel, view => view.ContentControlCalls.ViewModel)
                .DisposeWith(disposable);
        });
    }
}
