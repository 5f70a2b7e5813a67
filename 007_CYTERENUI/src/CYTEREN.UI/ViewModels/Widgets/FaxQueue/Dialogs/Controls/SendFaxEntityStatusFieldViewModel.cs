/*
 * Adapts the shared entity status field for the send-fax dialog's search results by turning off
 * double-click execution, hover buttons and the extra menu. Each constructor calls Initialize
 * after the base constructor has run, so these flags override whatever the base set.
 */
using System.Reactive.Concurrency;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Widgets.FaxQueue.Dialogs.Controls;

public class SendFaxEntityStatusFieldViewModel : EntityStatusFieldViewModel
{
    public SendFaxEntityStatusFieldViewModel(
        UserDetails userDetails,
        IPhoneService? phoneService = null,
        IScheduler? scheduler = null) : base(userDetails, phoneService, scheduler)
    {
        Initialize();
    }

    /// <summary>
    /// Unlike the UserDetails overload, this one passes no scheduler to the base.
    /// </summary>
    public SendFaxEntityStatusFieldViewModel(
        ResolvedContact resolvedContact,
        IPhoneService? phoneService = null) : base(resolvedContact, phoneService)
    {
        Initialize();
    }

    private void Initialize()
    {
        IsDoubleClickExecuteActive = false;
        HoverButtonsVisible = false;
        IsExtraMenuRequired = false;
    }
}
