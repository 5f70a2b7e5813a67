/*
 * Turns an answer to a call invitation into a JavaScript call string. A non-default action reports
 * acceptance with that action, while the default value reports rejection.
 */
using CYTEREN.UI.Services.Toasts.Models;

namespace CYTEREN.UI.Models.WebViewApi;

public struct NeonCall
{
    public string Uuid { get; set; }

    public ToastNeonCallAction ToastNeonCallAction { get; set; }

    public override string ToString()
    {
        return ToastNeonCallAction != default
            ? $"window.neonInviteAccepted(\"{Uuid}\", \"{ToastNeonCallAction}\");"
            : $"window.neonInviteRejected(\"{Uuid}\");";
    }
}
