/*
 * Whether an expert-mode setting holds its default or a custom value.
 */
namespace CYTEREN.UI.Models.Dialogs.Settings
{
    public enum ExpertModeStatus
    {
        Default,
        Custom
    }
}
