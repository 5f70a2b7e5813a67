/*
 * Send-fax variant of the entity status field view model. It hands either a UCI user or a resolved
 * contact, plus any optional services, to the base constructor. Both constructors then call
 * Initialize, so an entry in the send-fax search results never runs its action on double-click and
 * never shows hover buttons.
 */
using System.Reactive.Concurrency;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;

namespace CYTEREN.UI.ViewModels.Dialogs.SendFax.Controls
{
    public class SendFaxEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        #region Constructors

        public SendFaxEntityStatusFieldViewModel(UciUser uciUser,
            IUciConnectionService uciConnectionService = null,
            IPhoneService phoneService = null,
            IScheduler scheduler = null)
            : base(uciUser, uciConnectionService, phoneService, scheduler)
        {
            Initialize();
        }

        public SendFaxEntityStatusFieldViewModel(ResolvedContact resolvedContact,
            IUciConnectionService uciConnectionService = null,
            IPhoneService phoneService = null)
            : base(resolvedContact, uciConnectionService, phoneService)
        {
            Initialize();
        }

        /// <summary>
        /// Runs after the base constructor in both overloads, so these two settings override
        /// whatever the base class set up.
        /// </summary>
        private void Initialize()
        {
            IsDoubleClickExecuteActive = false;
            HoverButtonsVisible = false;
        }

        #endregion Constructors
    }
}
