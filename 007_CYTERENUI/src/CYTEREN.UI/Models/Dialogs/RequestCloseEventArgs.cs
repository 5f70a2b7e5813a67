/*
 * Event data carrying the nullable result that a dialog should close with.
 */
using System;

namespace CYTEREN.UI.Models.Dialogs
{
    public class RequestCloseEventArgs : EventArgs
    {
        public bool? DialogResult { get; }

        public RequestCloseEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }
    }
}
