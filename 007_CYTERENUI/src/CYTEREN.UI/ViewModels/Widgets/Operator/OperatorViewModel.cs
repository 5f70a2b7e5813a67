/*
 * Builds the operator widget's call lists from the phone service's call groups. Every group's
 * participants are flattened into one observable list, keyed by participant id, and re-evaluated
 * when a participant's call state changes, with refreshes buffered over 150 ms. Two filtered
 * pipelines project ringing participants into incoming-call view models and on-hold participants
 * into held-call view models, each bound on the UI scheduler. A third pipeline follows the primary
 * call group and exposes a connected-call view model while its primary participant's state
 * qualifies. All subscriptions share one composite disposable that is released on dispose.
 */
#nullable enable

using DynamicData;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Operator.Controls;
using CYTEREN.Utils.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace CYTEREN.UI.ViewModels.Widgets.Operator;

/// <summary>
/// Operator Tile View Model
/// </summary>
public class OperatorViewModel : WidgetViewModel, IContent
{
  private bool _disposed;
  /// <summary>
  /// Assigned by Bind in the constructor. It mirrors the ringing filter, and DisposeMany disposes
  /// each item as it leaves the filter or when the pipeline is torn down.
  /// </summary>
  private readonly ReadOnlyObservableCollection<OperatorIncomingCallViewModel>? _incomingCallsViewModels;
  private readonly ReadOnlyObservableCollection<OperatorHeldCallViewModel>? _heldCallsViewModels;

  /// <summary>
  /// Gets the active call. Toggled based on the primary call group.
  /// </summary>
  [ObservableAsProperty]
  public OperatorConnectedCallViewModel? ConnectedCallViewModel => field;

  /// <summary>
  /// Gets the incoming calls view models.
  /// </summary>
  public ReadOnlyObservableCollection<OperatorIncomingCallViewModel>? IncomingCallsViewModels => _incomingCallsViewModels;

  /// <summary>
  /// Gets the held calls view models.
  /// </summary>
  public ReadOnlyObservableCollection<OperatorHeldCallViewModel>? HeldCallsViewModels => _heldCallsViewModels;

  /// <summary>
  /// Collection of IDisposable.
  /// </summary>
  private readonly CompositeDisposable _cleanUp = new();

  /// <summary>
  /// Static description the workspace uses to offer this widget: telephony group, default size 6 by
  /// 4, minimum 3 by 2.
  /// </summary>
  public static AttachableInfo AttachableInfo { get; } = new()
  {
    Title = LocalizationResource.CommonOperator,
    IconName = "operator.svg",
    ImageCategory = ImageCategory.Common,
    WorkspaceFrameContentType = WorkspaceFrameContentType.Operator,
    AttachableGroup = AttachableGroup.Telephony,
    AttachableType = AttachableType.Widget,
    WorkspaceFrameContentFilterType = null,
    WorkspaceFrameContentInfoType = null,
    DefaultHeight = 6,
    DefaultWidth = 4,
    MinimalHeight = 3,
    MinimalWidth = 2
  };

  /// <summary>
  /// Initializes a new instance of the <see cref="OperatorViewModel"/> class.
  /// </summary>
  public OperatorViewModel(IPhoneService? phoneService = null, IScheduler? scheduler = null)
  {
    SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "Operator");
    // Parameter null checks
    phoneService ??= Locator.Current.GetService<IPhoneService>();

    // Create a connection to the Active Call Hub room. The call participants are the ones that belong to registered phones.
    var callParticipantList = phoneService.Connect()
                                          .TransformMany(callGroup => callGroup.CallParticipants, callParticipant => callParticipant.CallParticipantId)
                                          .AutoRefreshOnObservable(callParticipant => callParticipant.CallStateChanged, TimeSpan.FromMilliseconds(150))
                                          .RemoveKey()
                                          .AsObservableList()
                                          .DisposeWith(_cleanUp);

    // IncomingCalls View Models
    callParticipantList.Connect()
                       .Filter(callParticipant => callParticipant.CallState == OneHubCallState.Ringing)
                       .Transform(callParticipant => new OperatorIncomingCallViewModel(callParticipant))
                       .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                       .Bind(out _incomingCallsViewModels)
                       .DisposeMany()
                       .SubscribeWithErrorLogging(Logger, "Error in ringing callgroups observable pipeline")
                       .DisposeWith(_cleanUp);

    // ParkedCalls View Models

    callParticipantList.Connect()
                       .Filter(callParticipant => callParticipant.CallState == OneHubCallState.OnHold)
                       .Transform(callParticipant => new OperatorHeldCallViewModel(callParticipant))
                       .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                       .Bind(out _heldCallsViewModels)
                       .DisposeMany()
                       .SubscribeWithErrorLogging(Logger, "Error in parked callgroups observable pipeline")
                       .DisposeWith(_cleanUp);

    // ActiveCall ViewModel
    phoneService.PrimaryCallGroupChanged
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(150))
                .Select(callGroup =>
                {
                  // When there is no primary group, a single null is emitted so the connected call
                  // disappears. Switch has already dropped the previous group's inner stream.
                  if (callGroup is null)
                  {
                    return Observable.Return<OperatorConnectedCallViewModel?>(null);
                  }

                  // One proxy is created per primary group. The Finally below disposes it once
                  // Switch moves to the next group or the pipeline is disposed.
                  var callGroupProxy = new CallGroupProxy(callGroup);

                  // The stream re-emits whenever the primary participant's call state changes on
                  // the proxy. The call remains on screen while the participant moves, for
                  // example, from Connected to OnHold.
                  return callGroupProxy.WhenAnyValue(x => x.PrimaryCallParticipantProxy.CallState)
                                       .Select(callState =>
                                       {
                                         // Connected, OnHold and NotKnownYet always show the call.
                                         // Ringing shows it only for an outgoing call, so an
                                         // incoming ringing call is left to the incoming list. For
                                         // example, Ringing with an Incoming direction yields
                                         // null.
                                         if (callState is OneHubCallState.Connected or OneHubCallState.OnHold or OneHubCallState.NotKnownYet || callState is OneHubCallState.Ringing && callGroup.PrimaryCallParticipant?.CallDirection == OneHubCallDirection.Outgoing)
                                         {
                                           return CreateActiveCallViewModel(callGroup.PrimaryCallParticipant);
                                         }

                                         return null;
                                       })
                                       .Finally(callGroupProxy.Dispose);
                })
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ConnectedCallViewModel)
                .DisposeWith(_cleanUp);

    return;

    // Builds the view model published through ToPropertyEx. The value currently shown is disposed
    // first because a new instance replaces it on every qualifying state change.
    OperatorConnectedCallViewModel? CreateActiveCallViewModel(CallParticipant? callParticipant)
    {
      ConnectedCallViewModel?.Dispose();

      // A primary group without a primary participant produces no connected call. The old view
      // model has already been disposed at this point.
      if (callParticipant is null)
      {
        return null;
      }

      return new OperatorConnectedCallViewModel(callParticipant);
    }
  }

  /// <summary>
  /// The _disposed flag makes a repeated call skip the composite. The base class is still told to
  /// dispose each time.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        // Disposing the composite ends all four pipelines, including the participant list. Through
        // DisposeMany, this also disposes every incoming and held call view model still bound.
        _cleanUp?.Dispose();
      }

      _disposed = true;
    }
    base.Dispose(disposing);
  }
}
