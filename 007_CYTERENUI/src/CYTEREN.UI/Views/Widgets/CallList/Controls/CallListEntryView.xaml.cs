/*
 * Displays one call-list entry by binding a view model's call data, icons and commands to the
 * controls declared in the markup. All bindings are created inside WhenActivated and attached to
 * its disposable, so they exist only while the view is active and are released when it
 * deactivates. Most values come from the view model's EntryProxy, and several icons are shown or
 * collapsed based on its flags. The view also passes the view model's context menu entries to a
 * shared helper and mirrors the view model into DataContext.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;

namespace CYTEREN.UI.Views.Widgets.CallList.Controls;
public partial class CallListEntryView : ReactiveUI.ReactiveUserControl
<
    CYTEREN.UI.ViewModels.Widgets.CallList.Controls.CallListEntryViewModel
> 
{
    public CallListEntryView()
    {
        InitializeComponent();

        // Everything registered here is disposed on deactivation, so a re-activated view rebinds
        // cleanly instead of stacking duplicate subscriptions.
        this.WhenActivated(disposable =>
        {
            // The view model is read when the menu opens, so the entries passed are the current
            // ones; a null view model passes null entries.
            this.Events().ContextMenuOpening
                .Subscribe(e => ContextMenuHelper.ShowContextMenu(e, this, ViewModel?.ContextMenuEntries))
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandPlaceCall, view => view.ButtonPlaceCall).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandShowChat, view => view.ButtonShowRelatedChat).DisposeWith(disposable);

            // The status area collapses while no status view model is present, so an empty
            // placeholder takes no layout space.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntityStatusViewModel,
                    view => view.ContentControlEntityStatus.Visibility,
                    entityStatus => entityStatus is null ? Visibility.Collapsed : Visibility.Visible
                )
                .DisposeWith(disposable);

            // The same status view model is handed to the content control, which presents it with
            // its own view.
            this.OneWayBind(ViewModel, viewModel => viewModel.EntityStatusViewModel, view => view.ContentControlEntityStatus.ViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            // The name and number are also bound as tooltips so that text cut off by a narrow
            // column can still be read in full.
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Name, view => view.TextBlockName.ToolTip)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.PhoneNumber, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.PhoneNumber, view => view.TextBlockNumber.ToolTip)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Date, view => view.TextBlockDate.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Time, view => view.TextBlockTime.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.CallStateImage, view => view.ImageCallResult.Source)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.CallState, view => view.ImageCallResult.ToolTip)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntryProxy.HasComment,
                    view => view.ImageComment.Visibility,
                    hasComment => hasComment ? Visibility.Visible : Visibility.Collapsed
                )
                .DisposeWith(disposable);

            // The transcription icon appears only when the id is neither null nor empty; the id
            // itself is never displayed.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntryProxy.TranscriptionId,
                    view => view.ImageTranscription.Visibility,
                    transcriptionId => !string.IsNullOrEmpty(transcriptionId) ? Visibility.Visible : Visibility.Collapsed
                )
                .DisposeWith(disposable);

            // ReactiveUI's boolean converter maps the flag onto Visibility, which gives the same
            // result as the inline ternary used for HasComment.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntryProxy.HasVoicemail,
                    view => view.ImageVoicemail.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter()
                )
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntryProxy.IsCalledBack,
                    view => view.ImageCalledBack.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter()
                )
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Duration, view => view.TextBlockDuration.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.GroupName, view => view.TextBlockGroup.Text)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.EntryProxy.IsAnswered,
                    view => view.StackPanelAnsweredBy.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter()
                )
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.AnsweredBy, view => view.TextBlockAnsweredBy.Text)
                .DisposeWith(disposable);

            // The border becomes visible only for a group call that also has a non-empty group
            // name, so a group call without a name keeps it collapsed even though the group text
            // is still bound. Because the chain runs through ViewModel and EntryProxy, the value
            // is recomputed when either object is replaced.
            this.WhenAnyValue(
                    x => x.ViewModel.EntryProxy.IsGroupCall,
                    x => x.ViewModel.EntryProxy.GroupName,
                    (isGroupCall, groupName) => isGroupCall && !string.IsNullOrEmpty(groupName)
                )
                .BindTo(this, x => x.BorderGroup.Visibility, null, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // The called-back tooltip is built with a localized format string; the timestamp is
            // formatted as a two-digit day, a dot, the full month name and a 24-hour time, and the
            // author fills the second placeholder.
            this.WhenAnyValue(
                    x => x.ViewModel.EntryProxy.CalledBackModified,
                    x => x.ViewModel.EntryProxy.CalledBackAuthor,
                    (modified, author) => string.Format(
                        LocalizationResource.CallListEntryTooltipAnsweredBy,
                        modified.ToString("dd. MMMM, HH:mm"),
                        author
                    )
                )
                .BindTo(this, x => x.ImageCalledBack.ToolTip)
                .DisposeWith(disposable);
            
            // Mirroring the view model into DataContext lets any markup bindings and child
            // elements that inherit DataContext resolve against the current view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
