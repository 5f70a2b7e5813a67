/*
 * Mutable hardware event carrying a headset action, the SIP call id it targets and any digits; all
 * three are set through public setters after construction.
 */
using SolvaRia.Headsets;
using SolvaRia.Headsets.Headsets;

namespace CYTEREN.Domain.Models.Events
{
    public class HeadsetActionEvent : EventBase
    {
        public override EventType EventType => EventType.HeadsetActionEvent;

        public override EventTypeFilter EventFilter => EventTypeFilter.HardwareEvents;

        public HeadsetAction HeadsetAction { get; set; }

        public int PjCallId { get; set; }

        public string Digits { get; set; }
    }
}
