/*
 * Shows a contact, user or function key as an entity status field in the call manager. A single
 * click places a consultation call from the given participant's call to that entity, and the
 * forward hover button forwards the participant's call there. Each of the three constructors lets
 * the base class build the entity from its source, then calls Initialize with the participant id,
 * which replaces the base click and forward commands. Both actions resolve the target with
 * GetDestination, which prefers the entity's primary phone number over its function key id.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using ReactiveUI;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls
{
    public class ConsultationEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        #region -- Fields --

        private bool _disposed;

        private string _callParticipantId;

        #endregion

        #region -- Constructors --

        public ConsultationEntityStatusFieldViewModel(string callParticipantId, UciUser uciUser, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null, IScheduler scheduler = null)
            : base(uciUser, uciConnectionService, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        public ConsultationEntityStatusFieldViewModel(string callParticipantId, UciFunctionKey uciFunctionKey, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null, IScheduler scheduler = null)
            : base(uciFunctionKey, uciConnectionService, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        public ConsultationEntityStatusFieldViewModel(string callParticipantId, ResolvedContact resolvedContact, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null)
            : base(resolvedContact, uciConnectionService, phoneService)
        {
            // Unlike the other two constructors, this one passes no scheduler to the base class.
            Initialize(callParticipantId);
        }

        #endregion

        #region -- Private methods --

        private void Initialize(string callParticipantId)
        {
            _callParticipantId = callParticipantId;

            // These settings run after the base constructor, so they override the base defaults. A
            // single click acts, a double click does nothing, and only the forward hover button
            // stays visible.
            IsSingleClickExecuteActive = true;
            IsDoubleClickExecuteActive = false;

            TransparentBackgroundRequired = true;
            HidePlaceCallHoverButton = true;
            HideShowRelatedChatHoverButton = true;
            HideForwardHoverButton = false;

            ForwardCallCommand = ReactiveCommand.Create(ForwardCall);

            // Overriding defaults
            CommandSingleClick = ReactiveCommand.Create(ConsultationCall);
        }

        private void ConsultationCall()
        {
            // The phone number source is reported as Unknown for calls placed from this field.
            PhoneService.PlaceConsultationCall(GetDestination(), _callParticipantId, PhoneNumberSource.Unknown);
        }

        private void ForwardCall()
        {
            PhoneService.Forward(_callParticipantId, GetDestination(), PhoneNumberSource.Unknown);
        }

        private string GetDestination()
        {
            // A non-empty primary number wins. For an entity whose primary number is null or
            // empty, the function key id is returned instead, even if that is empty too.
            string primaryPhoneNumber = EntityStatusViewModel.PrimaryPhoneNumber;
            string functionKeyId = EntityStatusViewModel.FunctionKeyId;

            if (!string.IsNullOrEmpty(primaryPhoneNumber))
            {
                return primaryPhoneNumber;
            }

            return functionKeyId;
        }

        #endregion

        #region -- Overrides --

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The casts dispose only ReactiveCommand<Unit, Unit> instances such as those
                // created in Initialize; any other command type yields null and is skipped.
                if (disposing)
                {
                    (ForwardCallCommand as ReactiveCommand<Unit, Unit>)?.Dispose();
                    (CommandSingleClick as ReactiveCommand<Unit, Unit>)?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
