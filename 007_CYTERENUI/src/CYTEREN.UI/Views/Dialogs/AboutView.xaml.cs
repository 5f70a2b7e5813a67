/*
 * Connects the about dialog's controls to its view model through ReactiveUI bindings that are
 * created each time the view activates and disposed when it deactivates. Commands drive the update
 * actions and cancelling, while one-way bindings show the licence text and update details and
 * switch panels on and off based on update availability and whether updating is possible.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.ViewModels.Dialogs;

namespace CYTEREN.UI.Views.Dialogs;

public partial class AboutView : ReactiveUserControl<AboutViewModel>
{
    public AboutView()
    {
        // Creates the named controls that the bindings reference, so it has to run before any
        // activation.
        InitializeComponent();

        // Bindings
        this.WhenActivated(disposable =>
        {
            // Bind commands
            this.BindCommand(ViewModel, viewModel => viewModel.CommandNextUpdateAction, view => view.ButtonNextUpdateAction).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSkipUpdate, view => view.ButtonSkipUpdate).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);

            // Bind properties
            this.OneWayBind(ViewModel, viewModel => viewModel.Licences, view => view.RichTextBoxLicences.Text).DisposeWith(disposable);

            // The update details border is shown only while IsUpdateAvailable is true; the
            // converter turns the boolean into a Visibility value.
            this.OneWayBind(ViewModel,
                viewModel => viewModel.IsUpdateAvailable,
                view => view.BorderUpdateInfo.Visibility,
                vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.UpdateName, view => view.TextBlockName.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.UpdateVersion, view => view.TextBlockVersion.Text).DisposeWith(disposable);
            // The publish date goes through DateTimeTypeConverter for its display text.
            this.OneWayBind(ViewModel, viewModel => viewModel.UpdatePublishDate, view => view.TextBlockPublishDate.Text, vmToViewConverterOverride: new DateTimeTypeConverter()).DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                viewModel => viewModel.NextUpdateActionDescription,
                view => view.ButtonNextUpdateAction.Content)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                viewModel => viewModel.IsUpdateDownloadOngoing,
                view => view.ButtonNextUpdateAction.IsLoading)
                .DisposeWith(disposable);
            // The same flag also drives IsLoading above, so while a download runs the button shows
            // loading and cannot be pressed again.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsUpdateDownloadOngoing, view => view.ButtonNextUpdateAction.IsEnabled, isUpdateDownloadOngoing => !isUpdateDownloadOngoing).DisposeWith(disposable);

            // The Inverse hint shows this panel when CanUpdate is false, while the next binding
            // shows the action grid when it is true, so only one of them is visible at a time.
            this.OneWayBind(ViewModel,
                viewModel => viewModel.CanUpdate,
                view => view.DockPanelCannotUpdate.Visibility,
                BooleanToVisibilityHint.Inverse,
                new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                viewModel => viewModel.CanUpdate,
                view => view.UniformGridUpdateActions.Visibility,
                vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            // Skip visibility follows IsUpdateAvailable, not CanUpdate.
            this.OneWayBind(ViewModel,
                viewModel => viewModel.IsUpdateAvailable,
                view => view.ButtonSkipUpdate.Visibility,
                vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.CurrentUpdateActionDescription, view => view.TextBlockCurrentUpdateAction.Text).DisposeWith(disposable);
        });
    }
}
