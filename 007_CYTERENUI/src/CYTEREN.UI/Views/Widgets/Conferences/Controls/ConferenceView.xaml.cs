/*
 * Displays a single conference entry: its title, its start date and time, and a moderator icon
 * whose visibility follows IsModerator. It binds an email-participants button and a
 * start-conference button to commands, and it fills the context menu from the view model's entries
 * each time the menu opens.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using ReactiveUI;
using SVGImage.SVG;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Resources;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;

namespace CYTEREN.UI.Views.Widgets.Conferences.Controls
{

    public partial class ConferenceView : ReactiveUserControl<ConferenceViewModel>
    {
        public ConferenceView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // When no view model is set, null entries are passed to the helper.
                this.Events() .ContextMenuOpening .Subscribe(e => { ContextMenuHelper.ShowContextMenu(e, this, ViewModel?.ContextMenuEntries); }) .DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.CommandSendEmailToParticipants, view => view.ButtonSendEmailToParticipants) .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandStartConference, view => view.ButtonStartConference) .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.Conference.IsModerator, view => view.ImageModerator.Visibility, new BooleanToVisibilityTypeConverter()) .DisposeWith(disposable);
                // StartTime feeds two text blocks, this one as a long date and the next as a short
                // time, both formatted with the current culture.
                this.OneWayBind(ViewModel, viewModel => viewModel.Conference.StartTime, view => view.TextBlockStartDate.Text, startTime => startTime.ToLongDateString()) .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.Conference.StartTime, view => view.TextBlockStartTime.Text, startTime => startTime.ToShortTimeString()) .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.Conference.Name, view => view.TextBlockTitle.Text) .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext) .DisposeWith(disposable);
            });
        }
    }
}
