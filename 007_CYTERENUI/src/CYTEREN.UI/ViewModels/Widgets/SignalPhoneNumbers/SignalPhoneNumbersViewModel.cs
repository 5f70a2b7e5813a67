/*
 * Drives the signal phone numbers widget. It listens to the me-service's live set of signal
 * numbers and keeps only the visible ones. Each one becomes a SignalPhoneNumberViewModel, with its
 * group name fetched when it has a group, and the view models are sorted and bound to a read-only
 * collection on the UI thread. Item view models are disposed when they leave the set and when the
 * subscription ends.
 */
using DynamicData;
using DynamicData.Binding;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SolvaRia.Utils;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils.Extensions;
using CYTEREN.Domain.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.SignalPhoneNumbers;

public class SignalPhoneNumbersViewModel : WidgetViewModel, IContent
{
    #region Private Members

    private bool _disposed;
    private readonly IOneHubGroupService _groupService;
    private readonly CompositeDisposable _cleanUp = new();

    #endregion
    
    #region Public Properties

    /// <summary>
    /// Static widget description with no filter type and no info type. Its default size is 6 high
    /// by 4 wide, and its minimum is 4 high by 3 wide.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.SettingsTelephonySignalNumber,
        IconName = "eye.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType = WorkspaceFrameContentType.SignalingPhoneNumbers,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.Content,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType = null,
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 4,
        MinimalWidth = 3
        };

    /// <summary>
    /// Assigned once by Bind in the constructor through its out parameter.
    /// </summary>
    private readonly ReadOnlyObservableCollection<SignalPhoneNumberViewModel> _signalPhoneNumbers;

    public ReadOnlyObservableCollection<SignalPhoneNumberViewModel> SignalPhoneNumbers => _signalPhoneNumbers;

    #endregion

    #region Constructors

    /// <summary>
    /// The sort key is 0 for ungrouped numbers, 1 for grouped numbers and 2 for withheld numbers,
    /// with ties broken by display text. For example, an ungrouped "+49 30 9", a grouped "+49 30 1"
    /// and a withheld number appear in that order. A batch of more than 25 changes is applied to
    /// the bound collection as one reset instead of item by item.
    /// </summary>
    public SignalPhoneNumbersViewModel(IOneHubMeService oneHubMeService = null, IOneHubGroupService groupService = null, IScheduler scheduler = null)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "SignalPhoneNumbers");

        _groupService = ValidateUtils.EnsureService<IOneHubGroupService>(groupService);
        oneHubMeService = ValidateUtils.EnsureService<IOneHubMeService>(oneHubMeService);

        // Subscribe to signal phone numbers changes
        oneHubMeService.ConnectSignalPhoneNumbers()
            .Filter(signalPhoneNumber => signalPhoneNumber.Visible)
            .TransformAsync(CreateSignalPhoneNumberViewModelAsync)
            .Sort(SortExpressionComparer<SignalPhoneNumberViewModel>
                .Ascending(vm => vm.IsWithheld ? 2 : vm.GroupVisible ? 1 : 0)
                .ThenByAscending(vm => vm.DisplayNumber))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _signalPhoneNumbers, resetThreshold: 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in signal phone numbers observable pipeline")
            .DisposeWith(_cleanUp);
    }

    #endregion

    #region Private Methods

    private async Task<SignalPhoneNumberViewModel> CreateSignalPhoneNumberViewModelAsync(
        OneHubSignalPhoneNumber signalPhoneNumber)
    {
        // A null or empty group id gives an empty group name, so GroupVisible is false and the
        // entry sorts with the ungrouped numbers unless it is withheld.
        if (string.IsNullOrEmpty(signalPhoneNumber.GroupId))
        {
            return new SignalPhoneNumberViewModel(signalPhoneNumber, string.Empty);
        }

        // The child is created without services, so it resolves its me-service from the locator
        // itself.
        var groupName = await _groupService.GetGroupNameAsync(signalPhoneNumber.GroupId);
        return new SignalPhoneNumberViewModel(signalPhoneNumber, groupName);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Ends the pipeline subscription, and through DisposeMany this also disposes the
                // item view models still in the list.
                _cleanUp?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
