/*
 * Internal event handing a UCI soft phone configuration to its listeners.
 */
using CYTEREN.Domain.Models.Uci.Phone;

namespace CYTEREN.Domain.Models.Events;

public class UciSoftPhoneConfigurationEvent : EventBase
{
    public UciSoftPhoneConfiguration Configuration { get; }

    public override EventType EventType => EventType.UciSoftPhoneConfigurationEvent;

    public override EventTypeFilter EventFilter => EventTypeFilter.InternalEvents;

    public UciSoftPhoneConfigurationEvent(UciSoftPhoneConfiguration configuration)
    {
        Configuration = configuration;
    }
}
