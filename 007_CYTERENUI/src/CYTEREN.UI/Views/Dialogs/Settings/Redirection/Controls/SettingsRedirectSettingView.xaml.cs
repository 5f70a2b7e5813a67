/*
 * Connects a redirect-settings row to its view model through ReactiveUI bindings, which are
 * created each time the view is activated. The two radio buttons write a target type into the view
 * model. One-way bindings derive visibility, enabled state, group names and checked state from
 * view-model values. Two-way bindings carry the timeout, destination number, mailbox and enabled
 * flag. Every binding is added to the activation's disposable, so all of them stop when the view
 * deactivates.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls
{
	/// <summary>
	///     The SettingsRedirectSettingView logic
	/// </summary>
	public partial class SettingsRedirectSettingView
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="SettingsRedirectSettingView" /> class.
		/// </summary>
		public SettingsRedirectSettingView()
		{
			// Creates the named XAML controls that the activation block binds to.
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				// Only Checked is observed, so unchecking a button writes nothing. The newly
				// checked button's own Checked event supplies the new value.
				RadioButtonDestinationTypeVoicemail.Events()
					.Checked
					.Select(_ => OneHubRedirectTargetType.Voicemail)
					.BindTo(ViewModel, x => x.RedirectTargetType)
					.DisposeWith(disposable);

				RadioButtonDestinationTypePhoneNumber.Events()
					.Checked
					.Select(_ => OneHubRedirectTargetType.PhoneNumber)
					.BindTo(ViewModel, x => x.RedirectTargetType)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.IsGroupRedirect,
						view => view.ImageGroup.Visibility,
						null,
						new BooleanToVisibilityTypeConverter())
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.Title,
						view => view.TextBlockTitle.Text)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.PhoneNumber,
						view => view.TextBlockCalledNumber.Text)
					.DisposeWith(disposable);

				// The timeout picker is shown only for a no-answer redirect. Any other redirect
				// type collapses it, so it takes no layout space.
				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.RedirectType,
						view => view.ComboBoxTimeout.Visibility,
						uciRedirectType => uciRedirectType == OneHubRedirectType.NoAnswer ? Visibility.Visible : Visibility.Collapsed)
					.DisposeWith(disposable);

				// Both buttons get the same group name from PhoneNumberId, so each row's pair is
				// mutually exclusive without affecting the buttons in other rows.
				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.PhoneNumberId,
						view => view.RadioButtonDestinationTypeVoicemail.GroupName)
					.DisposeWith(disposable);

				// The null-conditional comparison yields false when Mailboxes is null, so
				// voicemail stays disabled unless at least one mailbox exists.
				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.Mailboxes,
						view => view.RadioButtonDestinationTypeVoicemail.IsEnabled,
						mailboxes => mailboxes?.Count > 0)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.PhoneNumberId,
						view => view.RadioButtonDestinationTypePhoneNumber.GroupName)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.Mailboxes,
						view => view.ComboBoxDestinationMailbox.ItemsSource)
					.DisposeWith(disposable);

				// These checked-state bindings close the loop with the Checked streams. Clicking a
				// button sets RedirectTargetType, which then re-evaluates both IsChecked values.
				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.RedirectTargetType,
						view => view.RadioButtonDestinationTypeVoicemail.IsChecked,
						destinationType => destinationType == OneHubRedirectTargetType.Voicemail)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.RedirectTargetType,
						view => view.RadioButtonDestinationTypePhoneNumber.IsChecked,
						destinationType => destinationType == OneHubRedirectTargetType.PhoneNumber)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.RedirectTargetType,
						view => view.ComboBoxDestinationMailbox.IsEnabled,
						destinationType => destinationType == OneHubRedirectTargetType.Voicemail)
					.DisposeWith(disposable);

				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.RedirectTargetType,
						view => view.TextBoxDestinationPhoneNumber.IsEnabled,
						destinationType => destinationType == OneHubRedirectTargetType.PhoneNumber)
					.DisposeWith(disposable);

				// The enabled checkbox can be toggled only when the row has a non-empty phone
				// number.
				this.OneWayBind(
						ViewModel,
						viewModel => viewModel.PhoneNumber,
						view => view.CheckBoxEnabled.IsEnabled,
						destination => !String.IsNullOrEmpty(destination))
					.DisposeWith(disposable);

				// The combo box items are matched as invariant strings of whole seconds, so 20
				// seconds selects "20". Going back, the selected item is parsed as an integer. A
				// null or non-numeric item becomes TimeSpan.Zero.
				this.Bind(ViewModel,
						viewModel => viewModel.Timeout,
						view => view.ComboBoxTimeout.SelectedItem,
						timeout => timeout.TotalSeconds.ToString(CultureInfo.InvariantCulture),
						timeoutObject => Int32.TryParse((String)timeoutObject, out var timeout) ? TimeSpan.FromSeconds(timeout) : TimeSpan.Zero)
					.DisposeWith(disposable);

				this.Bind(ViewModel,
						viewModel => viewModel.DestinationPhoneNumber,
						view => view.TextBoxDestinationPhoneNumber.Text)
					.DisposeWith(disposable);

				this.Bind(ViewModel,
						viewModel => viewModel.DestinationMailbox,
						view => view.ComboBoxDestinationMailbox.SelectedItem)
					.DisposeWith(disposable);

				this.Bind(ViewModel,
						viewModel => viewModel.IsEnabled,
						view => view.CheckBoxEnabled.IsChecked)
					.DisposeWith(disposable);
			});
		}
	}
}
