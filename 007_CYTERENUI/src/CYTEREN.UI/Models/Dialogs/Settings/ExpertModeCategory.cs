/*
 * Categories that group expert-mode settings; Unknown comes first, so it is value 0 and the
 * default.
 */
namespace CYTEREN.UI.Models.Dialogs.Settings
{
    public enum ExpertModeCategory
    {
        Unknown,
        Connection,
        Telephony,
        Presence,
        Chat,
        Logging,
        Ringing,
        Voice,
        AutoUpdate,
        Fax,
        CallManager,
        Video,
        View,
        Settings
    }
}
