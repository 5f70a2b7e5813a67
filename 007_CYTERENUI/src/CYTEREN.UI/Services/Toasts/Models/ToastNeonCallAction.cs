/*
 * Choices for a meeting call toast: decline, or accept with or without a camera.
 */
namespace CYTEREN.UI.Services.Toasts.Models
{
    public enum ToastNeonCallAction
    {
        Decline,
        AcceptWithCamera,
        AcceptWithoutCamera
    }
}
