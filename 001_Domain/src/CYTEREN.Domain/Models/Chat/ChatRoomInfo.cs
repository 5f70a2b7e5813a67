/*
 * Describes a chat room, or a placeholder room that stands for a roster group.
 */
namespace CYTEREN.Domain.Models.Chat;

public class ChatRoomInfo
{
    public string Jid { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsDummyForRosterGroup { get; set; }
    public string RosterGroupName { get; set; }

    internal ChatRoomInfo(string jid, string name, string rosterGroupName)
    {
        Jid = jid;
        Name = name;
        RosterGroupName = rosterGroupName;
        // Description uses the roster group name when it is not null and otherwise the room name.
        // An empty group name therefore gives an empty Description while IsDummyForRosterGroup
        // stays false.
        Description = RosterGroupName ?? Name;
        IsDummyForRosterGroup = !string.IsNullOrEmpty(rosterGroupName);
    }

    // parameterless constructor for deserializing
    public ChatRoomInfo()
    {
    }
}
