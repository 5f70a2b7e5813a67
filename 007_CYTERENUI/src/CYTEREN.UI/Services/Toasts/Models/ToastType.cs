/*
 * Kinds of toast, matching IToastService's Show methods, with ChatMessageSafe as a second chat
 * message kind.
 */
namespace CYTEREN.UI.Services.Toasts.Models
{
    public enum ToastType
    {
        Neon,
        Call,
        CallMissed,
        ChatMessage,
        ChatMessageSafe,
        Update,
        PermissionChanged,
        CallTranscription,
        CallOnChosenPhoneFailed
    }
}
