/*
 * Tracks the Windows session lock and a running meeting as settable flags, publishes
 * session-active changes, and sets chat presence state and message asynchronously; UpdateIdleTime
 * refreshes idle tracking.
 */
using System;
using System.Threading.Tasks;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.UI.Services.Status
{
    public interface IStatusService
    {
        IObservable<bool> WindowsSessionActiveChanged { get; }

        bool IsNeonMeetingRunning { get; set; }

        bool IsWindowsSessionLocked { get; set; }

        Task SetChatPresenceAsync(XmppPresenceState xmppPresenceState, string customChatPresenceMessage);

        Task SetPresenceMessageAsync(string customChatPresenceMessage);

        void UpdateIdleTime();
    }
}
