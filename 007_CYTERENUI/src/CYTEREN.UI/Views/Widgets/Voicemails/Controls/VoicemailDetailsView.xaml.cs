/*
 * Shows the details of the selected voicemail entry, with buttons to call back, move it to another
 * folder or delete it, and an embedded audio player. All bindings are made in the activation
 * block, so they exist only while the view is active and are disposed together when it
 * deactivates. Values are read through the view model's selected entry and its proxy.
 */
using CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;
using CYTEREN.Localization;
using System.Windows;
using ReactiveUI;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.Voicemails.Controls;

/// <summary>
/// Interaktionslogik für VoicemailDetailsView.xaml
/// </summary>
public partial class VoicemailDetailsView : ReactiveUserControl<VoicemailDetailsViewModel>
{
    public VoicemailDetailsView()
    {
        InitializeComponent();

        // Each binding is added to the activation disposable so that it is released on
        // deactivation.
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, x => x.CommandPlaceCall, x => x.ButtonNumber).DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.CommandMoveTo, x => x.ButtonMoveTo).DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.CommandDelete, x => x.ButtonDelete).DisposeWith(disposable);

            this.OneWayBind(ViewModel, x => x.SelectedEntryViewModel!.EntryProxy.Name, x => x.TextBlockName.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.SelectedEntryViewModel!.EntryProxy.PhoneNumber, x => x.ButtonNumber.Content).DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.SelectedEntryViewModel!.EntryProxy.Duration, x => x.TextBlockDuration.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.SelectedEntryViewModel!.EntryProxy.GroupName, x => x.TextBlockGroup.Text).DisposeWith(disposable);            
            // The button label names the folder the entry would move to. If the entry is in
            // Private, the label offers "move to voicemail"; any other folder offers "move to
            // private".
            this.OneWayBind(ViewModel, x => x.SelectedEntryViewModel!.VoicemailFolder, x => x.ButtonMoveTo.Content, uciVoiceFolder => uciVoiceFolder == Domain.Services.Voicemail.Models.OneHubVoicemailFolder.Private ? LocalizationResource.CommonMenuItemMoveToVoicemail : LocalizationResource.CommonMenuItemMoveToPrivate).DisposeWith(disposable);

            this.OneWayBind(ViewModel, x => x.AudioPlayerViewModel, x => x.ContentControlPlayer.ViewModel).DisposeWith(disposable);

            // The group title shows only when both conditions hold. For example, IsGroupCall true
            // with an empty GroupName yields false, so the title is not visible.
            this.WhenAnyValue(x => x.ViewModel.SelectedEntryViewModel.EntryProxy.IsGroupCall, x => x.ViewModel.SelectedEntryViewModel.EntryProxy.GroupName, (isGroupCall, groupName) =>
                    isGroupCall && !string.IsNullOrEmpty(groupName))
                .BindTo(this, x => x.TextBlockGroupTitle.Visibility, new BooleanToVisibilityTypeConverter()).DisposeWith(disposable);
            // The group border uses the same condition, so it appears and disappears together with
            // the title.
            this.WhenAnyValue(x => x.ViewModel.SelectedEntryViewModel.EntryProxy.IsGroupCall, x => x.ViewModel.SelectedEntryViewModel.EntryProxy.GroupName, (isGroupCall, groupName) =>
                    isGroupCall && !string.IsNullOrEmpty(groupName))
                .BindTo(this, x => x.BorderGroup.Visibility, new BooleanToVisibilityTypeConverter()).DisposeWith(disposable);
            
            // Either the date or the time changing produces a new combined text in the form "date,
            // time".
            this.WhenAnyValue(x => x.ViewModel.SelectedEntryViewModel.EntryProxy.Date, x => x.ViewModel.SelectedEntryViewModel.EntryProxy.Time,
                (date, time) => $"{date}, {time}").BindTo(this, x => x.TextBlockDateTime.Text).DisposeWith(disposable);
        });
    }
}
