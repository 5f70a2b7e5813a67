/*
 * Choice made from a call toast: decline or answer; Decline is value 0.
 */
namespace CYTEREN.UI.Services.Toasts.Models
{
    public enum ToastCallAction
    {
        Decline,
        Answer
    }
}
