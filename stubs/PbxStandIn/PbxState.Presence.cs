// Stand-in for the PBX: what a user's state shows of its sessions: the chat presence its chat sessions sent (the
// <show> of the last available presence: away, xa, dnd), and the hash of its avatar.
using System.Linq;
using System.Security.Cryptography;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public partial class PbxState
    {
        /// <summary>Available while a session is logged in; the chat presence of a chat session says away or do not disturb.</summary>
        internal ChatPresenceState ChatPresence(PbxUser user)
        {
            var sessions = Sessions(user).ToList();
            var shows = sessions.Where(s => s.ChatPresence is not null).Select(s => (string)s.ChatPresence.Element(s.ChatPresence.Name.Namespace + "show")).ToList();
            return !sessions.Any() ? ChatPresenceState.UNAVAILABLE
                : shows.Any(show => show is null or "chat") ? ChatPresenceState.AVAILABLE
                : shows.Contains("dnd") ? ChatPresenceState.DO_NOT_DISTURB
                : shows.Any() ? ChatPresenceState.AWAY
                : ChatPresenceState.AVAILABLE;
        }

        /// <summary>The hash getImageOfHash knows the avatar by; empty when the user has none.</summary>
        internal static string AvatarHash(PbxUser user) =>
            user?.Avatar is null ? string.Empty : System.Convert.ToHexString(SHA256.HashData(user.Avatar)).ToLowerInvariant();

        /// <summary>The user's avatar changed (null: removed): its state shows the new hash.</summary>
        internal void RaiseUserState(PbxUser user, byte[] avatar)
        {
            lock (this)
            {
                user.Avatar = avatar;
                RaiseUserState(user);
            }
        }

        internal byte[] AvatarOfHash(string hash) =>
            string.IsNullOrEmpty(hash) ? null : Users.FirstOrDefault(u => AvatarHash(u) == hash)?.Avatar;
    }
}
