/*
 * Fills a detail panel for one call-list entry and wires its buttons to commands, using ReactiveUI
 * bindings that are set up each time the view is activated. Most displayed values come from the
 * selected entry's proxy, reached through SelectedEntryViewModel.EntryProxy. Some values, such as
 * the transcription flags, the summary tasks and the comment editor state, come straight from the
 * panel's own view model. Boolean flags are turned into Visibility through
 * BooleanToVisibilityTypeConverter, and the Inverse hint shows an element only while its flag is
 * false. Every binding is added to the activation's disposable, so all of them are released
 * together on deactivation and rebuilt on the next activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.CallList.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.CallList.Controls;

public partial class CallListEntryDetailsView
{
	public CallListEntryDetailsView()
	{
		// InitializeComponent creates the named XAML elements, such as ButtonNumber and
		// TextBoxComment, that the activation block below binds to.
		InitializeComponent();
		
		// The disposable passed in collects every subscription made in this block, so none of them
		// outlive the activation.
		this.WhenActivated(disposable =>
		{
		    // ButtonNumber does two jobs: clicking it places the call, and its content and tooltip
		    // show the entry's phone number (see the bindings further down).
		    this.BindCommand(ViewModel, viewModel => viewModel.CommandPlaceCall, view => view.ButtonNumber)
			    .DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandMarkCalledBack, view => view.ButtonMarkCalledBack)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandUnmarkCalledBack, view => view.ButtonUnmarkCalledBack)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandShowComment, view => view.ButtonShowComment)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandSaveComment, view => view.ButtonSaveComment)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandDeleteComment, view => view.ButtonDeleteComment)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandShowTranscription, view => view.ButtonShowTranscription)
				.DisposeWith(disposable);
			
			// The entry's status has its own view model, which is handed to a hosted content
			// control so that control renders it.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntityStatusViewModel, view => view.ContentControlEntityStatus.ViewModel)
				.DisposeWith(disposable);
		    
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.Name, view => view.TextBlockName.Text)
			    .DisposeWith(disposable);
		    
		    // The same name is bound a second time into the tooltip, so the text block's tooltip
		    // shows the name as well.
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.Name, view => view.TextBlockName.ToolTip)
			    .DisposeWith(disposable);
		    
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.PhoneNumber, view => view.ButtonNumber.Content)
			    .DisposeWith(disposable);
		    
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.PhoneNumber, view => view.ButtonNumber.ToolTip)
			    .DisposeWith(disposable);
		    
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.CallStateImage, view => view.ImageCallResult.Source)
			    .DisposeWith(disposable);

		    // The selector turns the Inbound flag into a localized label: true gives the incoming
		    // text and false gives the outgoing text.
		    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.Inbound, view => view.TextBlockCallState.Text,
				    inbound => inbound ? LocalizationResource.EnumCallFolderINCOMING : LocalizationResource.EnumCallFolderOUTGOING)
			    .DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.Duration, view => view.TextBlockDuration.Text)
				.DisposeWith(disposable);
			
			// The answered-by title and its panel both follow IsAnswered, so the two appear and
			// disappear together.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.IsAnswered, view => view.TextBlockAnsweredByTitle.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.IsAnswered, view => view.StackPanelAnsweredBy.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.AnsweredBy, view => view.TextBlockAnsweredBy.Text)
				.DisposeWith(disposable);

			// With the Inverse hint, the mark-called-back panel shows only while IsCalledBack is
			// false. The called-back time and author below use the plain hint and show only while
			// it is true, so just one of the two groups is visible at a time.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.IsCalledBack, view => view.StackPanelMarkCalledBack.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);

			// The timestamp uses the pattern "dd. MMMM, HH:mm". For example, the 5th of March at
			// 14:07 renders as "05. March, 14:07" under an English culture, and the month name
			// follows the current culture.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.CalledBackModified, view => view.TextBlockCalledBackModified.Text,
					modified => $"{modified:dd. MMMM, HH:mm}")
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.IsCalledBack, view => view.TextBlockCalledBackModified.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);

			// The author is passed as the single argument to the localized CallListEntryDetailsBy
			// format string.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.CalledBackAuthor, view => view.TextBlockCalledBackAuthor.Text,
					author => string.Format(LocalizationResource.CallListEntryDetailsBy, author))
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.IsCalledBack, view => view.TextBlockCalledBackAuthor.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.GroupName, view => view.TextBlockGroup.Text)
				.DisposeWith(disposable);
			
			// The group title appears only when IsGroupCall is true and GroupName is not empty,
			// and it is recomputed whenever either value changes. A group call with an empty name
			// keeps the title hidden.
			this.WhenAnyValue(x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.IsGroupCall, x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.GroupName, (isGroupCall, groupName) => isGroupCall && !string.IsNullOrEmpty(groupName)).BindTo(this, x => x.TextBlockGroupTitle.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.WhenAnyValue(x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.IsGroupCall, x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.GroupName, (isGroupCall, groupName) => isGroupCall && !string.IsNullOrEmpty(groupName)).BindTo(this, x => x.BorderGroup.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// The voicemail label and the audio player both follow HasVoicemail. The player gets
			// its own view model from AudioPlayerViewModel.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.HasVoicemail, view => view.TextBlockVoicemail.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.HasVoicemail, view => view.ContentControlPlayer.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.AudioPlayerViewModel, view => view.ContentControlPlayer.ViewModel)
				.DisposeWith(disposable);

			// Together with the next binding, this covers three cases. With the capability and a
			// transcription, the available panel shows. With the capability but no transcription,
			// the not-available panel shows. Without the capability, neither panel shows.
			this.WhenAnyValue(x => x.ViewModel!.HasTranscription, x => x.ViewModel!.HasTranscriptionCapability, (hasTranscription, hasTranscriptionCapability) => hasTranscription && hasTranscriptionCapability).BindTo(this, x => x.StackPanelTranscriptionAvailable.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.WhenAnyValue(x => x.ViewModel!.HasTranscription, x => x.ViewModel!.HasTranscriptionCapability, (hasTranscription, hasTranscriptionCapability) => hasTranscription == false && hasTranscriptionCapability).BindTo(this, x => x.StackPanelTranscriptionNotAvailable.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// The transcription heading depends only on the capability flag, not on whether a
			// transcription exists.
			this.OneWayBind(ViewModel, viewModel => viewModel.HasTranscriptionCapability, view => view.TextBlockTranscription.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// Date and Time are joined with ", " and the text is rebuilt when either one changes.
			// For example, "Mon" and "09:30" give "Mon, 09:30".
			this.WhenAnyValue(x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.Date, x => x.ViewModel!.SelectedEntryViewModel.EntryProxy.Time, (date, time) => date + ", " + time).BindTo(this, x => x.TextBlockDateTime.Text)
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SummaryTasks, view => view.ItemsControlSummaryTasks.ItemsSource)
				.DisposeWith(disposable);

			// The summary-task expander shows only when all three flags are true. Any one false
			// flag hides it.
			this.WhenAnyValue(x => x.ViewModel!.HasTranscription, x => x.ViewModel!.HasTranscriptionCapability, x => x.ViewModel!.HasSummaryTasks, (hasTranscription, hasTranscriptionCapability, hasSummaryTasks) => hasTranscription && hasTranscriptionCapability && hasSummaryTasks).BindTo(this, x => x.ExpanderSummaryTasks.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.WhenAnyValue(x => x.ViewModel!.HasTranscription, x => x.ViewModel!.HasTranscriptionCapability, x => x.ViewModel!.HasSummaryTasks, (hasTranscription, hasTranscriptionCapability, hasSummaryTasks) => hasTranscription && hasTranscriptionCapability && hasSummaryTasks).BindTo(this, x => x.ExpanderSummaryTasks.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// This binding is two-way. Expanding or collapsing in the UI writes
			// AreSummaryTasksExpanded back to the view model, and changing that property opens or
			// closes the expander.
			this.Bind(ViewModel, viewModel => viewModel.AreSummaryTasksExpanded, view => view.ExpanderSummaryTasks.IsExpanded)
				.DisposeWith(disposable);
			
			// With the Inverse hint, the show-comment panel hides while ShowComment is true. In
			// that state, the comment text box, the length counter and the comment buttons bound
			// below appear instead.
			this.OneWayBind(ViewModel, viewModel => viewModel.ShowComment, view => view.StackPanelShowComment.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.CommentModified, view => view.TextBlockCommentModified.Text,
					modified => $"{modified:dd. MMMM, HH:mm}")
				.DisposeWith(disposable);
			
			// The comment's timestamp and author lines follow HasComment, so they stay hidden for
			// entries without a comment.
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.HasComment, view => view.TextBlockCommentModified.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.CommentAuthor, view => view.TextBlockCommentAuthor.Text,
					author => string.Format(LocalizationResource.CallListEntryDetailsBy, author))
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.HasComment, view => view.TextBlockCommentAuthor.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// This binding is two-way, so text typed into the box is written into
			// EntryProxy.Comment, and changes to the proxy update the box.
			this.Bind(ViewModel, viewModel => viewModel.SelectedEntryViewModel.EntryProxy.Comment, view => view.TextBoxComment.Text)
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.ShowComment, view => view.TextBoxComment.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.ShowComment, view => view.TextBlockCommentLength.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			this.OneWayBind(ViewModel, viewModel => viewModel.ShowComment, view => view.UniformGridCommentButtons.Visibility, null, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposable);
			
			// The counter is computed from the text box itself, so it changes with every edit and
			// uses the text box's MaxLength. For example, 42 characters with MaxLength 250 passes
			// 42 and "250" to the localized length format.
			this.WhenAnyValue(x => x.TextBoxComment.Text, x => x.TextBoxComment.MaxLength, (comment, maxLength) => string.Format(LocalizationResource.EditCallListEntryCommentLength, comment.Length, maxLength.ToString())).BindTo(this, x => x.TextBlockCommentLength.Text)
				.DisposeWith(disposable);
		});
	}
}
