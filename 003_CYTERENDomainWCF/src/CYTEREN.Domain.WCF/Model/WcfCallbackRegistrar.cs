using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CoreWCF;
using NLog;

namespace CYTEREN.Domain.WCF.Model;

/// <summary>
///     Manage all registered WCF service callbacks (note that this is generic to provide multiple concurrent callback
///     registries).
/// </summary>
/// <typeparam name="T">Callback type</typeparam>
[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]  // used by other WCF services
[SuppressMessage("ReSharper", "UnusedType.Global")]  // used by other WCF services
public class WcfCallbackRegistrar<T>
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Removal queue: these stay in _wcfCallbacks until the next purge but are skipped on invoke.
    /// </summary>
    private readonly List<T> _faultedOrClosedCallbacks = new();
    private readonly HashSet<T> _enabledCallbacks = new();
    /// <summary>
    /// Guards all three collections; callbacks are never invoked while it is held.
    /// </summary>
    private readonly object _wcfCallbacksLock = new();
    /// <summary>
    /// Key is the client's callback channel, value the name given at registration.
    /// </summary>
    private readonly Dictionary<T, string> _wcfCallbacks = new();

    protected WcfCallbackRegistrar()
    {
    }
    /// <summary>
    ///     Request to be noticed about call state changes.
    /// </summary>
    /// <param name="name">the name of the WCF callback consumer</param>
    protected void RegisterCallback(string name)
    {
        try
        {
            _logger.Trace(name);

            // Needs a current WCF operation; otherwise OperationContext.Current is null and the
            // exception is only logged.
            var callback = OperationContext.Current.GetCallbackChannel<T>();
            if (callback == null)
            {
                return;
            }

            lock (_wcfCallbacksLock)
            {
                // A repeat from the same channel keeps the first name; one still queued for
                // removal is dropped at the next purge.
                if (_wcfCallbacks.ContainsKey(callback))
                {
                    _logger.Trace("is duplicate");
                    return;
                }

                _logger.Info($"Add {name} to callback list.");
                _wcfCallbacks.Add(callback, name);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    ///     Request to no longer be noticed about call state changes.
    /// </summary>
    protected void UnRegisterCallback()
    {
        try
        {
            _logger.Trace("");
            var callback = OperationContext.Current.GetCallbackChannel<T>();
            if (callback == null)
            {
                return;
            }
            // Only queues the channel; it leaves the registry at the next InvokeCallbacks.
            UnRegisterCallback(callback);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Determine self-registered callability
    /// </summary>
    /// <returns>True if callback is registered</returns>
    protected bool IsCallbackRegistered()
    {
        try
        {
            var callback = OperationContext.Current.GetCallbackChannel<T>();
            if (callback == null)
            {
                return false;
            }
            lock (_wcfCallbacksLock)
            {
                if (!_wcfCallbacks.ContainsKey(callback))
                {
                    return false;
                }
            }

            // Runs the ping on a background task, so true is returned before the channel is
            // tested.
            TriggerKeepAlivePingBack();
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        return false;
    }

    /// <summary>
    /// The application might want to get the resolve number callback only at certain times. This method determines if and when
    /// the resolve number callback should be involved.
    /// </summary>
    /// <param name="enable"></param>
    protected void EnableCallback(bool enable)
    {
        _logger.Info("");
        // Unlike the other entry points, exceptions here are not caught and reach the WCF caller.
        var callback = OperationContext.Current.GetCallbackChannel<T>();
        if (callback == null)
        {
            return;
        }

        lock (_wcfCallbacksLock)
        {
            // Enabling does not register; an enabled but unregistered channel is never invoked.
            if (enable)
            {
                _enabledCallbacks.Add(callback);
            }
            else
            {
                if (_enabledCallbacks.Contains(callback))
                {
                    _enabledCallbacks.Remove(callback);
                }
            }
        }
    }

    private void UnRegisterCallback(T callback)
    {
        try
        {
            lock (_wcfCallbacksLock)
            {
                if (_enabledCallbacks.Contains(callback))
                {
                    _enabledCallbacks.Remove(callback);
                }

                if (!_wcfCallbacks.ContainsKey(callback))
                {
                    _logger.Trace("Not in registered list anymore, ignore");
                    return;
                }

                if (_faultedOrClosedCallbacks.Contains(callback))
                {
                    _logger.Trace("Already in 'removal' list");
                    return;
                }

                _logger.Trace("Add to 'removal' list");
                _faultedOrClosedCallbacks.Add(callback);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private void RemoveFaultedOrClosedCallbacks(IReadOnlyCollection<T> brokenCallbacks)
    {
        lock (_wcfCallbacksLock)
        {
            if (brokenCallbacks != null)
            {
                _logger.Warn("Remove all broken callbacks");
                // Channels that threw leave the registry; the filter skips ones already removed.
                foreach (var callback in brokenCallbacks.Where(callback => _wcfCallbacks.ContainsKey(callback)))
                {
                    _wcfCallbacks.Remove(callback);
                }
            }

            if (_faultedOrClosedCallbacks.Count == 0)
            {
                return;
            }

            _logger.Debug("Remove all closed or faulted callbacks");
            // Where only enumerates the removal queue, so removing from _wcfCallbacks inside the
            // loop is allowed.
            foreach (var callback in _faultedOrClosedCallbacks.Where(callback => _wcfCallbacks.ContainsKey(callback)))
            {
                _wcfCallbacks.Remove(callback);
                if (_enabledCallbacks.Contains(callback))
                {
                    _enabledCallbacks.Remove(callback);
                }
            }

            _faultedOrClosedCallbacks.Clear();
        }
    }

    /// <summary>
    ///     Invoke to all WCF callback consumers
    ///     Should be executed within "Task", otherwise we'll end up with a deadlock...
    /// </summary>
    /// <param name="action">the WCF callback action</param>
    /// <param name="skipDisabled">true if only callbacks should be called that have been "enabled" by the application</param>
    protected void InvokeCallbacks(Action<T> action, bool skipDisabled)
    {
        List<T> brokenCallbacks = null;
        // Purge first so queued channels are not called; brokenCallbacks is still null here.
        RemoveFaultedOrClosedCallbacks(brokenCallbacks);

        var callbacks = new List<KeyValuePair<T, string>>();
        // Snapshot under the lock, invoke outside it, so a slow callback does not hold up other
        // registry calls.
        lock (_wcfCallbacksLock)
        {
            if (_wcfCallbacks.Count != 0)
            {
                foreach (var callback in _wcfCallbacks)
                {
                    if (_faultedOrClosedCallbacks.Count > 0 && _faultedOrClosedCallbacks.Contains(callback.Key))
                    {
                        _logger.Warn("Do not resolve number via closed / faulted callback");
                        continue;
                    }

                    if (skipDisabled && !_enabledCallbacks.Contains(callback.Key))
                    {
                        continue;
                    }

                    callbacks.Add(callback);
                }
            }
        }

        try
        {
            foreach (var callback in callbacks)
            {
                try
                {
                    // A throwing channel is recorded and skipped; the others are still called, and
                    // the recorded ones are removed below.
                    action(callback.Key);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Invoking callback failed");
                    brokenCallbacks ??= new List<T>();
                    brokenCallbacks.Add(callback.Key);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Enumerating through callbacks");
        }

        RemoveFaultedOrClosedCallbacks(brokenCallbacks);
    }

    /// <summary>
    /// Since this method is triggered when the connection is about to be lost / gone, we delegate it into a thread.
    /// </summary>
    private void TriggerKeepAlivePingBack()
    {
        // Fire and forget; the task is not awaited.
        _ = Task.Run(KeepAliveCallback);
    }

    protected virtual void KeepAliveCallback()
    {
        _logger.Trace("");
    }
}
