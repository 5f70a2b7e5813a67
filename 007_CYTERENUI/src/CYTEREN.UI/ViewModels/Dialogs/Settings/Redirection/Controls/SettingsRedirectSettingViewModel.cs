/*
 * Edits one call-redirect setting. The constructor loads the destination type, last mailbox, last
 * phone number, timeout and enabled flag from a UciRedirectSetting, along with read-only display
 * values. A derived Destination follows the type and resolves to a mailbox id or a phone number,
 * and whenever it turns null or empty the redirect is switched off. IsChanged compares the edited
 * state with the wrapped setting, and ResetRedirectSetting restores the loaded values.
 * GetUciRedirectSetting returns the wrapped object without copying any edits into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using Unit = System.Reactive.Unit;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls
{
    public class SettingsRedirectSettingViewModel : DisposableReactiveObject
    {
        #region Variables

        /// <summary>
        /// Holds the Destination pipeline; it is disposed with the view model.
        /// </summary>
        private readonly IDisposable? _destinationSubscribe;
        private readonly IDisposable? _isEnabledSubscribe;
        private readonly UciRedirectSetting _uciRedirectSetting;

        private bool _disposed;

        #endregion


        #region Properties

        [Reactive] public UciRedirectSettingDestinationType DestinationType { get; set; }

        [Reactive] public UciMailbox DestinationMailbox { get; set; }

        [Reactive] public string DestinationPhoneNumber { get; set; }

        [Reactive] public int Timeout { get; set; }

        [Reactive] public bool IsEnabled { get; set; }
        #endregion

        #region ObservableAsPropertyHelper

        /// <summary>
        /// Never assigned directly; the ToPropertyEx pipeline in the constructor feeds its value.
        /// </summary>
        [ObservableAsProperty] public string Destination { get; }

        #endregion

        public string Title { get; }

        public string CalledNumber { get; }
        
        public string CalledNumberId { get; }

        public bool IsGroupRedirect { get; }

        public UciRedirectSettingType UciRedirectType { get; }

        public List<UciMailbox> Mailboxes { get; }

        public SettingsRedirectSettingViewModel(UciRedirectSetting uciRedirectSetting)
        {
            _uciRedirectSetting = uciRedirectSetting;

            DestinationType = uciRedirectSetting.DestinationType;
            // The last mailbox and the last number are both kept. Switching DestinationType back
            // and forth therefore brings back the earlier choice for each kind.
            DestinationMailbox = uciRedirectSetting.LastDestinationMailbox;
            DestinationPhoneNumber = uciRedirectSetting.LastDestinationNumber;
            Timeout = uciRedirectSetting.Timeout;
            IsEnabled = uciRedirectSetting.IsEnabled;

            // A group redirect gets the group label; any other redirect gets the phone number
            // label.
            Title = uciRedirectSetting.IsGroupRedirect ? LocalizationResource.CommonGroup : LocalizationResource.CommonPhoneNumber;
            CalledNumber = uciRedirectSetting.CalledNumber;
            CalledNumberId = uciRedirectSetting.CalledNumberId;
            IsGroupRedirect = uciRedirectSetting.IsGroupRedirect;
            UciRedirectType = uciRedirectSetting.UciRedirectType;
            Mailboxes = uciRedirectSetting.Mailboxes;

            // WhenAnyValue emits the current values at once and again whenever any of the three
            // changes, passing each set through SelectDestination.
            _destinationSubscribe = this
                .WhenAnyValue(x => x.DestinationType, x => x.DestinationMailbox, x => x.DestinationPhoneNumber, SelectDestination)
                .ToPropertyEx(this, x => x.Destination);

            // Take a mailbox type with no mailbox chosen: Destination is empty, so IsEnabled
            // becomes false. Because the first value arrives at once, this can already switch the
            // setting off during construction, and IsChanged then reports a change if the loaded
            // setting was enabled.
            _isEnabledSubscribe = this
                .WhenAnyValue(x => x.Destination)
                .Where(string.IsNullOrEmpty)
                .Subscribe(_ => IsEnabled = false);
        }

        #region Methods

        public bool IsChanged()
        {
            // Only the derived Destination is compared. Editing the unused field, such as the
            // phone number while the type is mailbox, does not count as a change.
            if (Destination != _uciRedirectSetting.Destination)
            {
                return true;
            }

            if (DestinationType != _uciRedirectSetting.DestinationType)
            {
                return true;
            }

            if (Timeout != _uciRedirectSetting.Timeout)
            {
                return true;
            }

            if (IsEnabled != _uciRedirectSetting.IsEnabled)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The setting comes back as it was loaded, without the edits made in this view model.
        /// </summary>
        public UciRedirectSetting GetUciRedirectSetting()
        {
            return _uciRedirectSetting;
        }

        /// <summary>
        /// Each assignment re-runs the Destination pipeline, so Destination also returns to its
        /// loaded value.
        /// </summary>
        public void ResetRedirectSetting()
        {
            DestinationType = _uciRedirectSetting.DestinationType;
            DestinationMailbox = _uciRedirectSetting.LastDestinationMailbox;
            DestinationPhoneNumber = _uciRedirectSetting.LastDestinationNumber;
            Timeout = _uciRedirectSetting.Timeout;
            IsEnabled = _uciRedirectSetting.IsEnabled;
        }

        /// <summary>
        /// For the mailbox type this yields the mailbox id, or an empty string if no mailbox is
        /// chosen. Any other type yields the phone number as it stands, which may be empty.
        /// </summary>
        private string SelectDestination(UciRedirectSettingDestinationType destinationType, UciMailbox? destinationMailbox, string destinationPhoneNumber)
        {
            return destinationType == UciRedirectSettingDestinationType.UCI_REDIRECT_DESTINATION_TYPE_MAILBOX
                ? destinationMailbox?.MailboxId ?? string.Empty
                : destinationPhoneNumber;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Ends both subscriptions so they no longer update Destination or IsEnabled.
                    _destinationSubscribe?.Dispose();
                    _isEnabledSubscribe?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
