/*
 * Wraps one OneHubRedirect for editing in the redirection settings. The original redirect is kept
 * unchanged as the baseline. The target type, destinations, timeout and enabled flag are copied
 * into reactive properties that the UI edits. IsChanged and IsEnabledChanged compare these against
 * the original, and ResetRedirect copies them back. Each destination comes from the current target
 * when the target type matches, or otherwise from the redirect's last remembered destination. A
 * subscription turns the redirect off when no destination is set, and a validation rule on the
 * phone number feeds IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls
{
    public class SettingsRedirectViewModel : DisposableReactiveValidationObject
    {
        #region Fields

        private bool _disposed;
        private readonly IPhoneNumberConverterService _phoneNumberConverterService;

        #endregion

        #region Properties

        /// <summary>
        /// The baseline for IsChanged, IsEnabledChanged and ResetRedirect. It is never modified
        /// here.
        /// </summary>
        private readonly OneHubRedirect _redirect;

        public string Title => IsGroupRedirect ? LocalizationResource.CommonGroup : LocalizationResource.CommonPhoneNumber;
        public string RedirectId => _redirect.RedirectId;
        public string PhoneNumberId => _redirect.PhoneNumberId;
        public string PhoneNumber => _redirect.PhoneNumber;
        public bool IsGroupRedirect => _redirect.IsGroupRedirect;
        public OneHubRedirectType RedirectType => _redirect.RedirectType;
        public List<OneHubMailbox> Mailboxes => _redirect.Mailboxes;

        [Reactive]
        public OneHubRedirectTargetType RedirectTargetType { get; set; }

        [Reactive] public OneHubMailbox DestinationMailbox { get; set; }

        [Reactive] public string DestinationPhoneNumber { get; set; }

        [Reactive] public TimeSpan Timeout { get; set; }

        [Reactive] public bool IsEnabled { get; set; }

        /// <summary>
        /// Mirrors ValidationContext.Valid through the subscription set up in the constructor.
        /// </summary>
        [ObservableAsProperty] public bool IsValid { get; }

        #endregion

        #region Constructors

        public SettingsRedirectViewModel(OneHubRedirect redirect, IPhoneNumberConverterService phoneNumberConverterService = null)
        {
            _redirect = redirect;
            _phoneNumberConverterService = ValidateUtils.EnsureService(phoneNumberConverterService);

            // RedirectTargetType must be assigned first, because GetDestinationMailbox and
            // GetDestinationPhoneNumber branch on it.
            RedirectTargetType = redirect.RedirectTarget.RedirectTargetType;
            DestinationMailbox = GetDestinationMailbox();
            DestinationPhoneNumber = GetDestinationPhoneNumber();
            Timeout = redirect.Timeout;
            IsEnabled = redirect.Enabled;

            ValidationContext.Valid.ToPropertyEx(this, x => x.IsValid).DisposeWith(_cleanUp);

            // Fires on subscription and on each destination change. When the phone number is null
            // or empty and the mailbox is null, IsEnabled is forced to false. For example,
            // clearing the number while no mailbox is chosen disables the redirect. Nothing here
            // ever turns IsEnabled back on.
            this
                .WhenAnyValue(x => x.DestinationPhoneNumber, x => x.DestinationMailbox, 
                    (phoneNumber, mailbox) => !string.IsNullOrEmpty(phoneNumber) || mailbox != null)
                .Where(isDestination => !isDestination)
                .Subscribe(_ => IsEnabled = false)
                .DisposeWith(_cleanUp);

            // The error is shown on DestinationPhoneNumber, but it is re-evaluated whenever the
            // target type, the number or IsEnabled changes.
            this.ValidationRule(vm => vm.DestinationPhoneNumber, this
                    .WhenAnyValue(x => x.RedirectTargetType, x => x.DestinationPhoneNumber, x => x.IsEnabled,
                        IsRedirectionValid),
                isValid => isValid,
                _ => LocalizationResource.RedirectionValidationInvalidNumber).DisposeWith(_cleanUp);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true if there are any differences between the original and the edited redirect
        /// </summary>
        public bool IsChanged()
        {
            // IsEnabled is not compared here, because IsEnabledChanged reports it separately.
            if (RedirectTargetType != _redirect.RedirectTarget.RedirectTargetType) return true;

            // Only the destination that matches the current target type is compared. For example,
            // with a Number target, a changed mailbox does not count as a change.
            if (RedirectTargetType == OneHubRedirectTargetType.Number &&
                DestinationPhoneNumber != _redirect.RedirectTarget.PhoneNumber) return true;

            if (RedirectTargetType == OneHubRedirectTargetType.Mailbox &&
                DestinationMailbox != _redirect.RedirectTarget.Mailbox) return true;

            if (Timeout != _redirect.Timeout) return true;

            return false;
        }

        /// <summary>
        /// Returns true if the enabled flag has been changed
        /// </summary>
        public bool IsEnabledChanged()
        {
            return IsEnabled != _redirect.Enabled;
        }

        /// <summary>
        /// Resets edited redirects to original values
        /// </summary>
        public void ResetRedirect()
        {
            // The type is restored before the destinations, because both getters read the current
            // RedirectTargetType.
            RedirectTargetType = _redirect.RedirectTarget.RedirectTargetType;
            DestinationMailbox = GetDestinationMailbox();
            DestinationPhoneNumber = GetDestinationPhoneNumber();
            Timeout = _redirect.Timeout;
            IsEnabled = _redirect.Enabled;
        }

        private OneHubMailbox GetDestinationMailbox()
        {
            // For a non-mailbox target, this falls back to the last destination mailbox, so
            // switching the type to Mailbox offers the previous choice.
            return RedirectTargetType == OneHubRedirectTargetType.Mailbox
                ? _redirect.RedirectTarget.Mailbox
                : _redirect.LastDestinationMailbox;
        }

        private string GetDestinationPhoneNumber()
        {
            // For a non-number target, this falls back to the last destination phone number.
            return RedirectTargetType == OneHubRedirectTargetType.Number
                ? _redirect.RedirectTarget.PhoneNumber
                : _redirect.LastDestinationPhoneNumber;
        }

        private bool IsRedirectionValid(OneHubRedirectTargetType redirectTargetType, string destinationPhoneNumber, bool isEnabled)
        {
            // A mailbox target needs no number, so it is always valid.
            if (redirectTargetType == OneHubRedirectTargetType.Mailbox)
            {
                return true;
            }

            // The number is checked as raw input by the converter service.
            if (_phoneNumberConverterService.IsValidPhoneNumber(destinationPhoneNumber, PhoneNumberSource.Raw))
            {
                return true;
            }

            // An invalid number is accepted only when the redirect is disabled and it has no
            // mailboxes. For example, an empty number with IsEnabled false and zero mailboxes is
            // valid, while the same number with IsEnabled true is not.
            return !isEnabled && Mailboxes.Count == 0;
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The guard makes the subscriptions and rule in _cleanUp end only once. The base
            // Dispose always runs.
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready when the
        /// constructor calls DisposeWith, even though it is declared last.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = [];

        #endregion
    }
}
