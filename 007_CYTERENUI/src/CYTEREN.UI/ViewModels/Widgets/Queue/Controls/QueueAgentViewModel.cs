/*
 * Wraps one user agent for a queue view: a status-field view model is built once from the agent's
 * presence, and a call view model follows the agent's current queue call. Each value from the
 * agent's queue-call stream goes through GetQueueCallViewModel, which disposes the previous call
 * view model and then builds a new one, or yields null for a null call. The result is moved to the
 * given scheduler, or the main thread, and exposed as QueueCallViewModel. Disposing ends the
 * subscription before the view models are disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueAgentViewModel : DisposableReactiveObject
{
    #region Private Fields

    private readonly IDisposable _queueCallSubscribe;

    #endregion

    #region Public Properties

    [ObservableAsProperty]
    public QueueCallViewModel QueueCallViewModel { get; }

    public QueueAgentEntityStatusFieldViewModel QueueAgentEntityStatusFieldViewModel { get; private set; }

    #endregion Public Properties

    #region Constructors

    public QueueAgentViewModel(OneHubUserAgent userAgent, IPhoneService phoneService = null, IScheduler scheduler = null)
    {
        QueueAgentEntityStatusFieldViewModel = new QueueAgentEntityStatusFieldViewModel(userAgent.Presence, phoneService, scheduler);
        _queueCallSubscribe = userAgent.QueueAgent.UciQueueCallChanged
            .Select(GetQueueCallViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.QueueCallViewModel);
    }
    #endregion

    #region Private Methods

    private QueueCallViewModel GetQueueCallViewModel(OneHubQueueCall queueCall)
    {
        // This still reads the value built for the previous queue call, so the old view model is
        // disposed before its replacement is created.
        QueueCallViewModel?.Dispose();
        return queueCall is not null
            ? new QueueCallViewModel(queueCall)
            : null;
    }

    #endregion

    #region Dispose

    private bool _disposed = false;

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _queueCallSubscribe?.Dispose();
                QueueAgentEntityStatusFieldViewModel?.Dispose();
                QueueCallViewModel?.Dispose();
                QueueAgentEntityStatusFieldViewModel = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion
}
