/*
 * Dialog view model for entering an external conference participant by name, phone number and
 * email. Validation rules require a non-empty name and an email that MailAddress accepts, and the
 * submit command is enabled only while both hold; the phone number has no rule. The caller reads
 * Name, PhoneNumber and Email after the dialog returns true.
 */
using System;
using System.Net.Mail;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs
{
    public class AddParticipantManuallyViewModel : ValidateDialogViewModel
    {
        private bool _disposed;
        private readonly IDisposable _cleanUp;
        
        public override DialogType DialogType => DialogType.OverlappedClose;
       
        public override DialogProperties? DialogProperties => new DialogProperties
                                                             {
                                                                 Title = LocalizationResource.ConferenceAddParticipantManually,
                                                                 Width = 530,
                                                                 Height = 380
                                                             };

        [Reactive] public string Name { get; set; }
        [Reactive] public string PhoneNumber { get; set; }
        [Reactive] public string Email { get; set; }

        /// <inheritdoc/>
        public override ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }

        /// <summary>
        /// Passes Scheduler.Immediate to the base class instead of a UI scheduler.
        /// </summary>
        public AddParticipantManuallyViewModel() : base(Scheduler.Immediate)
        {

            ValidationHelper nameValidation = this.ValidationRule(
                                                                   vm => vm.Name,
                                                                   name => !string.IsNullOrEmpty(name),
                                                                   LocalizationResource.ConferenceAddParticipantManuallyConferencenameValidation);

            ValidationHelper emailValidation = this.ValidationRule(
                                                                    vm => vm.Email,
                                                                    email => !string.IsNullOrEmpty(email) &&
                                                                             MailAddress.TryCreate(email, out _),
                                                                    LocalizationResource.ConferenceAddParticipantManuallyEmailValidation);

            // Submit stays disabled until both validation rules hold.
            SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync, ValidationContext.Valid);

            // Bundles both validation helpers into one disposable so Dispose releases them
            // together.
            _cleanUp = Disposable.Create(() =>
                                         {
                                             nameValidation.Dispose();
                                             emailValidation.Dispose();
                                         });
        }

        /// <summary>
        /// The _disposed guard releases the rules and the submit command only once; the base
        /// Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                    SubmitAsyncCommand?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
