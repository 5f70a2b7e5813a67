// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using NLog;

namespace SolvaRia.Utils.Utils;

/// <summary>
/// Base of the services that do their work one item at a time, in the order enqueued, off the caller's thread.
/// Items enqueued before <see cref="BeginQueueing"/> wait for it; an exception of a handler is logged and the queue goes on.
/// <see cref="Dispose"/> accepts no more items; those already enqueued are still handled.
/// </summary>
public abstract class AsyncQueue<T> : IDisposable
{
    private readonly Channel<T> _queue;
    private readonly Logger _logger;
    private int _started;

    protected AsyncQueue()
        : this(Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true }))
    {
    }

    /// <summary>A queue of at most <paramref name="queueCapacity"/> items; an item enqueued while it is full is not handled.</summary>
    protected AsyncQueue(int queueCapacity)
        : this(Channel.CreateBounded<T>(new BoundedChannelOptions(queueCapacity) { SingleReader = true }))
    {
    }

    private AsyncQueue(Channel<T> queue)
    {
        _queue = queue;
        _logger = LogManager.GetLogger(NLogConfigurator.GetLoggerName(GetType(), null, null));
    }

    protected void BeginQueueing()
    {
        if (Interlocked.Exchange(ref _started, 1) == 0)
        {
            Task.Run(HandleQueueAsync);
        }
    }

    protected void Enqueue(T queuedObject)
    {
        if (!_queue.Writer.TryWrite(queuedObject))
        {
            _logger.Warn("Queue is full or disposed, item not handled");
        }
    }

    protected abstract Task HandleQueuedObjectAsync(T queuedObject);

    private async Task HandleQueueAsync()
    {
        await foreach (var queuedObject in _queue.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try
            {
                await HandleQueuedObjectAsync(queuedObject).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }
    }

    public virtual void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _queue.Writer.TryComplete();
        }
    }
}
