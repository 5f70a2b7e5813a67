/*
 * Internal event handing a REST base path, a login id and a password to receivers. The password
 * travels as the given SecureString, and all three values are fixed at construction.
 */
using System.Security;

namespace CYTEREN.Domain.Models.Events
{
    public class RestHttpConfigurationEvent : EventBase
    {
        public string RestBasePath { get; }

        public string LoginId { get; }

        public SecureString Password { get; }
        public override EventType EventType => EventType.RestHttpConfigurationEvent;

        public override EventTypeFilter EventFilter => EventTypeFilter.InternalEvents;

        public RestHttpConfigurationEvent(string restBasePath, string loginId, SecureString password)
        {
            RestBasePath = restBasePath;
            LoginId = loginId;
            Password = password;
        }
    }
}
