/*
 * Internal event handing XMPP connection settings to its listeners.
 */
namespace CYTEREN.Domain.Models.Events
{
    public class XmppConfigurationEvent : EventBase
    {
        public override EventType EventType => EventType.XmppConfigurationEvent;
        public override EventTypeFilter EventFilter => EventTypeFilter.InternalEvents;
        public ConnectionSettings Configuration { get; }

        public XmppConfigurationEvent(ConnectionSettings configuration)
        {
            Configuration = configuration;
        }
    
    }
}
