/*
 * Keeps a bindable list of view models for the agents of one queue who are currently logged on.
 * Agents arrive from the queue service as a DynamicData change set. Each agent is re-filtered
 * whenever its login state changes, then sorted by name. User details are resolved asynchronously
 * for each agent, which is then wrapped in a QueueAgentViewModel and handed to the UI scheduler.
 * Disposing ends the single pipeline subscription, and DisposeMany then disposes the item view
 * models it produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.Utils.Extensions;
using CYTEREN.UI.Models;
using Tasks = System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueAgentsViewModel : DisposableReactiveObject
{
    /// <summary>
    /// Used only to log errors that reach the end of the pipeline.
    /// </summary>
    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private readonly IEntityDetailsFactory _entityDetailsFactory;
    private bool _disposed;
    
    private readonly IDisposable _queueAgentViewModelsSubscribe;
    private readonly ReadOnlyObservableCollection<QueueAgentViewModel> _queueAgentViewModels;
    
    public ReadOnlyObservableCollection<QueueAgentViewModel> QueueAgentViewModels => _queueAgentViewModels;
    
    public QueueAgentsViewModel(
        string queueId,
        IOneHubQueueService? oneHubQueueService = null,
        IEntityDetailsFactory? entityDetailsFactory = null,
        IScheduler? scheduler = null
    )
    {
        // Dependencies not passed in are resolved from the Splat locator, so the registrations
        // must exist before construction.
        _entityDetailsFactory = entityDetailsFactory ?? Splat.Locator.Current.GetService<IEntityDetailsFactory>()!;
        oneHubQueueService ??= Splat.Locator.Current.GetService<IOneHubQueueService>()!;

        IObservable<IChangeSet<OneHubQueueAgent>> queueAgentsChangeSet =
            oneHubQueueService.ConnectQueueAgents(queueId);

        // AutoRefreshOnObservable re-runs the IsLoggedOn filter each time LoggedInChanged fires,
        // so an agent appears or disappears as it logs on or off. The second Filter drops agents
        // whose details could not be resolved, so each QueueAgentViewModel gets a non-null user
        // agent. DisposeMany disposes each view model when it leaves the list and all of them when
        // the subscription ends.
        _queueAgentViewModelsSubscribe = queueAgentsChangeSet
            .AutoRefreshOnObservable(queueAgent => queueAgent.LoggedInChanged)
            .Filter(queueAgent => queueAgent.IsLoggedOn)
            .Sort(SortExpressionComparer<OneHubQueueAgent>.Ascending(x => x.Name!))
            .TransformAsync(CreateUserAgentAsync)
            .Filter(userAgent => userAgent != null)
            .Transform(userAgent => new QueueAgentViewModel(userAgent!))
            .ObserveOn(scheduler ?? ReactiveUI.RxApp.MainThreadScheduler)
            .Bind(out _queueAgentViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging(
                _logger,
                "Error in queue agents observable pipeline"
            );
    }

    /// <summary>
    /// Returns null for a null agent, a null or empty user id, or a user the factory cannot
    /// resolve. Those nulls are removed by the filter that follows in the pipeline.
    /// </summary>
    private async Tasks.Task<OneHubUserAgent?> CreateUserAgentAsync(OneHubQueueAgent? queueAgent)
    {
        if (queueAgent == null)
            return null;

        var userId = queueAgent.UserId;
        if (string.IsNullOrEmpty(userId))
            return null;

        var userDetails = await _entityDetailsFactory.CreateUserDetailsByUserIdAsync(userId);

        if (userDetails == null)
            return null;

        return new OneHubUserAgent(queueAgent, userDetails);
    }

    #region IDisposable

    /// <summary>
    /// The _disposed flag makes repeated calls harmless for this class; the base is still called
    /// every time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Clean-up MANAGED resources in case of real Dispose request

                _queueAgentViewModelsSubscribe?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
