using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Utils;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.UI.Various;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;

/// <summary>
/// ViewModel for status wrapper for conferences.
/// </summary>
public class ConferenceEntityStatusFieldViewModel : EntityStatusFieldViewModel
{
    #region Constructors

    /// <summary>
    /// Instantiates a new instance of ConferenceEntityStatusFieldViewModel - multi-user version.
    /// </summary>
    /// <param name="userDetails">Details of the dialled conference contact</param> 
    /// <param name="phoneService">Phone Service instance for subscribing to call status updates</param> 
    /// <param name="scheduler">Scheduler instance for runtime scheduling</param>
    internal ConferenceEntityStatusFieldViewModel(
        UserDetails userDetails,
        IPhoneService phoneService = null,
        IScheduler scheduler = null)
        : base(userDetails, phoneService, scheduler) =>
        IsExtraMenuRequired = false;

    /// <summary>
    /// Instantiates a new instance of ConferenceEntityStatusFieldViewModel - single-user version.
    /// </summary>
    /// <param name="resolvedContact">Details of the dialled conference contact</param> 
    /// <param name="phoneService">Phone Service instance for subscribing to call status updates</param> 
    internal ConferenceEntityStatusFieldViewModel(
        ResolvedContact resolvedContact,
        IPhoneService phoneService = null)
        : base(resolvedContact, phoneService) =>
        IsExtraMenuRequired = false;

    #endregion
}
