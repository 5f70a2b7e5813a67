/*
 * Categories of the settings dialog, declared alphabetically; Browser is value 0 and therefore the
 * default.
 */
namespace CYTEREN.UI.Models.Dialogs.Settings
{
    public enum SettingsCategory
    {
        Browser,
        Chat,
        Extras,
        ExpertMode,
        FunctionKeyEditor,
        Personalization,
        Redirection,
        Telephony,
        UserAccount
    }
}
