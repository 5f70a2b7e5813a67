/*
 * Shows a contact, user or function key as an entity status field whose single click forwards the
 * given participant's call to that entity. The three constructors let the base class build the
 * entity, then Initialize stores the participant id. It also makes one ReactiveCommand serve as
 * both the forward command and the single-click command. ForwardCall picks the entity's primary
 * phone number and falls back to its function key id.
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
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls
{
    public class ForwardEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        #region -- Fields --

        private bool _disposed;

        private string _callParticipantId;

        #endregion

        #region -- Constructors --

        public ForwardEntityStatusFieldViewModel(string callParticipantId, UciUser uciUser, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null, IScheduler scheduler = null)
            : base(uciUser, uciConnectionService, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        public ForwardEntityStatusFieldViewModel(string callParticipantId, UciFunctionKey uciFunctionKey, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null, IScheduler scheduler = null)
            : base(uciFunctionKey, uciConnectionService, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        public ForwardEntityStatusFieldViewModel(string callParticipantId, ResolvedContact resolvedContact, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null)
            : base(resolvedContact, uciConnectionService, phoneService)
        {
            Initialize(callParticipantId);
        }

        #endregion

        #region -- Private methods --

        private void Initialize(string callParticipantId)
        {
            _callParticipantId = callParticipantId;

            IsSingleClickExecuteActive = true;
            IsDoubleClickExecuteActive = false;
            TransparentBackgroundRequired = true;

            // All hover buttons are hidden; the click itself performs the forward.
            HoverButtonsVisible = false;
            // The same instance is assigned to CommandSingleClick below, so Dispose only needs to
            // release ForwardCallCommand.
            ForwardCallCommand = ReactiveCommand.Create(ForwardCall);

            // Overriding defaults
            CommandSingleClick = ForwardCallCommand;
        }

        private void ForwardCall()
        {
            string primaryPhoneNumber = EntityStatusViewModel.PrimaryPhoneNumber;
            string functionKeyId = EntityStatusViewModel.FunctionKeyId;

            // For example, a null or empty primary number with a function key id set forwards to
            // the function key id, while any non-empty number takes precedence.
            string destination = string.IsNullOrEmpty(primaryPhoneNumber) ? functionKeyId : primaryPhoneNumber;

            // The number source is reported as Unknown.
            PhoneService.Forward(_callParticipantId, destination, PhoneNumberSource.Unknown);
        }

        #endregion

        #region -- Overrides --

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The cast skips disposal when ForwardCallCommand is not a ReactiveCommand<Unit,
                // Unit>.
                if (disposing)
                {
                    (ForwardCallCommand as ReactiveCommand<Unit, Unit>)?.Dispose();
                }

                _disposed = true;
            }
            
            base.Dispose(disposing);
        }

        #endregion
    }
}
