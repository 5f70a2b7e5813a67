/*
 * Contract for dialog view models: a dialog type, optional properties and a RequestClose event,
 * plus IDisposable.
 */
using System;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.Base
{
    public interface IDialogViewModel : IDisposable
    {

        DialogType DialogType { get; }

        DialogProperties? DialogProperties { get; }

        event RequestCloseEventHandler RequestClose;

        /// <summary>
        /// The delegate is nested in the interface, so code outside it names it
        /// IDialogViewModel.RequestCloseEventHandler.
        /// </summary>
        public delegate void RequestCloseEventHandler(object sender, RequestCloseEventArgs e);
    }
}
