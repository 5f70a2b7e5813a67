/*
 * Result of a settings change: changed, changed exclusively, or not changed; Changed is value 0.
 */
namespace CYTEREN.UI.Models.Dialogs.Settings
{
    public enum SettingsChangedState
    {
        Changed,
        ChangedExclusive,
        NotChanged
    }
}
