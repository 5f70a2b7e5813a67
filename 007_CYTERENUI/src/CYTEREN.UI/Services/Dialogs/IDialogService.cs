/*
 * Holds the main window and opens, caches, hides and closes view-model-backed windows keyed by a
 * contract string. Observables report when the main window changes, is deactivated or becomes
 * ready. The modal, modeless and custom variants each come in one form that takes only the
 * TViewModel type and one that takes an existing instance. Separate members handle the call
 * manager view and file or folder pickers.
 */
using System;
using CYTEREN.UI.Services.Dialogs.Models;

using System.Collections.Generic;
using System.Reactive;
using System.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.Services.Dialogs
{
    public interface IDialogService
    {
        Window MainWindow { get; set; }

        IntPtr MainWindowHandle { get; }

        IObservable<Window> MainWindowChanged { get; }

        IObservable<Unit> MainWindowDeactivatedChanged { get; }

        IObservable<Unit> MainWindowReadyChanged { get; }

        /// <summary>
        /// This overload returns void, so a caller that needs the dialog result must pass
        /// closedCallback; the overload taking an instance also returns the bool?.
        /// </summary>
        void ShowDialog<TViewModel>(string contract, Action<bool?> closedCallback = null, Window owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None, bool isCentered = false, bool hideMainWindow = false) where TViewModel : IDialogViewModel;

        bool? ShowDialog<TViewModel>(TViewModel viewModel, string contract, Action<bool?> closedCallback = null, Window owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None, bool isCentered = false, bool hideMainWindow = false) where TViewModel : IDialogViewModel;

        void Show<TViewModel>(string contract, Window owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel;

        void Show<TViewModel>(TViewModel viewModel, string viewModelKey, Window owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel;

        void Show<TViewModel>(TViewModel viewModel, string contract, string fallbackMessage, Window owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel;

        void ShowCustom<TViewModel>(string contract, bool setToForeground = false, bool openOnMainWindowScreen = false) where TViewModel : IDialogViewModel;

        void ShowCustom<TViewModel>(TViewModel viewModel, string contract, bool setToForeground = false, bool openOnMainWindowScreen = false, bool dismissOnBackgroundClick = false) where TViewModel : IDialogViewModel;

        bool? ShowMessage(string header, string message, Window owner = null, string submitText = null, string cancelBtnText = null, bool showCancelBtn = true);

        bool TryCreateCallManagerView(Func<Point> calculatePosition);

        void ShowCallManagerView(Func<Point> calculatePosition);

        void HideCallManagerView();

        /// <summary>
        /// Cached views are found by contract: TryGetCachedView hands back the window, while
        /// IsViewCached only answers yes or no.
        /// </summary>
        bool TryGetCachedView(string contract, out Window view);

        bool IsViewCached(string contract);

        void Close(string contract);

        /// <summary>
        /// exceptContracts is a params array, so a call with no arguments passes an empty array.
        /// </summary>
        void CloseAll(params string[] exceptContracts);

        void CloseAll<T>();

        void Hide(string contract);

        /// <summary>
        /// maxFileSize defaults to -1. The single-path picker also makes filter optional, while the
        /// multi-path picker requires it.
        /// </summary>
        string GetFilePathDialog(string initialDirectory, string filter = null, int maxFileSize = -1);

        List<string> GetFilePathsDialog(string initialDirectory, string filter, int maxFileSize = -1);

        string GetFolderPathDialog();
    }
}
