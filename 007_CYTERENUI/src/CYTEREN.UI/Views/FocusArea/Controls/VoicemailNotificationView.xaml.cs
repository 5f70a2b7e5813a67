/*
 * Shows a voicemail notification while the view is active: title, image and the time it arrived.
 * It also provides a button bound to the remove command and an embedded audio player. Every
 * binding is disposed on deactivation.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;

using ReactiveUI;
using CYTEREN.UI.ViewModels.FocusArea.Controls;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
/// Interaktionslogik für VoicemailNotificationView.xaml
/// </summary>
public partial class VoicemailNotificationView
{
	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="VoicemailNotificationView"/> Klasse.
	/// </summary>
	public VoicemailNotificationView()
	{
		InitializeComponent();
		this.WhenActivated(disposable =>
		{
			this.BindCommand(
					ViewModel,
					viewModel => viewModel.CommandRemoveNotification,
					view => view.ButtonRemoveNotification)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel,
					viewModel => viewModel.Title,
					view => view.TextBlockTitle.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel,
					viewModel => viewModel.ImageUri,
					view => view.Image.Source
				)
				.DisposeWith(disposable);

			// Converts the timestamp with the current culture's short time pattern and drops the
			// date. For example, 14:05:33 appears as "14:05" under a German culture.
			this.OneWayBind(ViewModel,
					viewModel => viewModel.Timestamp,
					view => view.TextBlockTime.Text,
					static timestamp => timestamp.ToShortTimeString()
				)
				.DisposeWith(disposable);

			// Passes the player's view model to the embedded control, which then resolves and
			// binds its own view.
			this.OneWayBind(ViewModel,
					viewModel => viewModel.AudioPlayerViewModel,
					view => view.ContentControlVoicePlayer.ViewModel
				)
				.DisposeWith(disposable);
		});
	}
}
