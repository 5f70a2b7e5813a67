/*
 * Builds three tabs for one queue in a fixed order: the live queue, then lost calls, then
 * successful calls. All of them use the same queue id, and both list tabs receive the same
 * optional call-list service. Disposing disposes every tab, clears the list and sets it to null.
 */
using System.Collections.Generic;

using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueCallsViewModel : DisposableReactiveObject
{
    #region Private Fields
    private bool _disposed;

    #endregion

    #region Public Properties

    public List<QueueCallsTabViewModel> QueueCallsChoices { get; private set; }
    #endregion

    #region Constructors

    public QueueCallsViewModel(string queueId, ICallListService callListService = null)
    {
        QueueCallsChoices = new List<QueueCallsTabViewModel>
        {
            new QueueCallsQueueTabViewModel(queueId),
            new QueueCallsListTabViewModel(queueId, CallFolder.LostCalls, callListService),
            new QueueCallsListTabViewModel(queueId, CallFolder.SuccessfulCalls, callListService)
        };
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Tabs are disposed before the list is cleared so that none is dropped undisposed;
                // null entries are skipped.
                QueueCallsChoices?.ForEach(queueCallsTabViewModel => { queueCallsTabViewModel?.Dispose(); });
                QueueCallsChoices?.Clear();
                QueueCallsChoices = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion
}
