using System.IO;
using NLog;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using System.Threading.Tasks;
using System.Windows;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.Views.Dialogs.Base;
using Microsoft.Win32;
using CYTEREN.Utils;
using IApplication = CYTEREN.UI.Models.IApplication;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Forms;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using DialogResult = CYTEREN.UI.Models.Dialogs.DialogResult;
using Screen = CYTEREN.Utils.Helper.ScreenHelper;
using SolvaRia.Utils.Utils;
using ReactiveUI;
using Splat;

namespace CYTEREN.UI.Services
{
    /// <summary>
    /// DialogManager.
    /// </summary>
    public class DialogService : IDialogService
    {
        #region Fields (3) 

        /// <summary>
        /// The cached view models.
        /// </summary>
        private readonly Dictionary<(Type, string?), IDialogViewModel> _cachedViewModels;

        /// <summary>
        /// The cached views.
        /// </summary>
        private readonly Dictionary<(Type, string?), IDialogView> _cachedViews;

        /// <summary>
        /// Logger for current class.
        /// </summary>
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        #endregion Fields 

        #region Constructors and Destructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogService" /> class.
        /// </summary>
        public DialogService()
        {
            // Both caches share the key (view model type, contract). A null contract is its own
            // key, separate from every named contract, and each key holds at most one dialog.
            _cachedViewModels = new Dictionary<(Type, string? contract), IDialogViewModel>();
            _cachedViews = new Dictionary<(Type, string? contract), IDialogView>();
        }

        #endregion Constructors and Destructors 

        #region Implemented Interfaces (1) 

        #region IDialogManager

        /// <summary>
        /// Not cached.
        /// </summary>
        /// <typeparam name="TViewModel">to be opened viewmodel</typeparam>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="dialogOwner"></param>
        public void Open<TViewModel>(string? contract = null, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            // Resolved through the Splat locator, which yields null for an unregistered type. Open
            // then only closes what is cached for the key.
            var viewModel = GetViewModel<TViewModel>();
            Open(viewModel, contract, dialogOwner);
        }

        /// <summary>
        /// Not cached.
        /// </summary>
        /// <typeparam name="TViewModel">to be opened viewmodel</typeparam>
        /// <param name="viewModel">injected viewmodel</param>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="dialogOwner"></param>
        public void Open<TViewModel>(TViewModel? viewModel, string? contract = null, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            // 1. check if anything existing can be closed
            if (IsExisting<TViewModel>(contract))
                Remove<TViewModel>(contract);

            // The cached dialog for the key is closed before this check, so a null view model
            // closes the existing dialog without opening another. With a null contract, Remove
            // closes every cached dialog of this type, named ones included.
            if (viewModel is null)
                return;

            // When no view resolves, nothing is cached, so a later call starts from scratch.
            var dialogView = GetView(viewModel);
            if (dialogView is null)
                return;

            // cache
            _cachedViewModels.Add((typeof(TViewModel), contract), viewModel);
            // The view is cached under the same key as its view model. Add throws on a key that is
            // already present; the Remove at the top has cleared both entries.
            _cachedViews.Add((typeof(TViewModel), contract), dialogView);

            // WindowStartupLocation only takes effect when a window is first shown, so placement
            // must come before Show.
            SetStartupLocation(dialogView, dialogOwner);
            Show(dialogView);
        }

        /// <summary>
        /// Try to open dialog - if viewModel is cached.
        /// </summary>
        /// <typeparam name="TViewModel">type of the viewmodel</typeparam>
        /// <param name="replaceViewModel">if viewmodel is cached, try to activate and replace (optional)</param>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        public void TryOpen<TViewModel>(bool replaceViewModel, string? contract = null, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            // A new view model is resolved even when a dialog is cached. With replaceViewModel
            // false and a cached view, it goes unused.
            var viewModel = GetViewModel<TViewModel>();

            TryOpen(viewModel, replaceViewModel, contract, dialogOwner);
        }

        /// <summary>
        /// Try to open dialog - if viewModel is cached.
        /// </summary>
        /// <param name="replaceViewModel">if viewmodel is cached, try to activate and replace (optional)</param>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        /// <typeparam name="TViewModel">to be opened viewmodel</typeparam>
        /// <param name="viewModel">injected viewmodel</param>
        /// <param name="setOwnerFallback">
        /// set main window as dialog owner as fallback - if no active owner window is available
        /// </param>
        /// <param name="startupOnMainWindowScreen"></param>
        public void TryOpen<TViewModel>(TViewModel? viewModel, bool replaceViewModel, string? contract = null,
            IDialogOwner? dialogOwner = null, bool setOwnerFallback = true, bool startupOnMainWindowScreen = false)
            where TViewModel : class, IDialogViewModel
        {
            // 1. check if anything existing can be closed
            if (IsExisting<TViewModel>(contract) &&
                ActivateExisting(replaceViewModel ? viewModel : default, contract))
                return;

            // Reached when nothing is cached for the key, or when the cached view could not be
            // activated.
            if (viewModel is null)
                return;

            var dialogView = GetView(viewModel);
            if (dialogView is null)
                return;

            // cache
            _cachedViewModels.Add((typeof(TViewModel), contract), viewModel);
            _cachedViews.Add((typeof(TViewModel), contract), dialogView);

            // Only this overload forwards setOwnerFallback and startupOnMainWindowScreen. The
            // others use the defaults: main window as fallback owner, no main-screen placement.
            SetStartupLocation(dialogView, dialogOwner, setOwnerFallback, startupOnMainWindowScreen);
            Show(dialogView);
        }

        /// <summary>
        /// Not cached.
        /// </summary>
        /// <typeparam name="TViewModel">to be opened viewmodel</typeparam>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        public async Task OpenAsync<TViewModel>(string? contract = null, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            // 1. check if anything existing can be closed
            if (IsExisting<TViewModel>(contract) && ActivateExisting(default(TViewModel), contract))
                return;

            // Unlike Open, an existing dialog for the key is activated and kept. The view model is
            // resolved only when none exists.
            var viewModel = GetViewModel<TViewModel>();
            if (viewModel is null)
                return;

            var dialogView = await GetViewAsync(viewModel);
            if (dialogView is null)
                return;

            // cache
            _cachedViewModels.Add((typeof(TViewModel), contract), viewModel);
            _cachedViews.Add((typeof(TViewModel), contract), dialogView);

            SetStartupLocation(dialogView, dialogOwner);
            // Show is modeless, so the task completes once the window is shown, not when it
            // closes.
            await ShowAsync(dialogView);
        }

        /// <summary>
        /// Not cached.
        /// </summary>
        /// <returns><see cref="DialogResult"/></returns>
        /// <typeparam name="TViewModel">to be opened viewmodel</typeparam>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        public DialogResult OpenDialog<TViewModel>(TViewModel viewModel, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            // Modal dialogs are never cached, so IsExisting never sees them and several of the
            // same type may be opened in turn.
            if (viewModel == null)
                return DialogResult.Close;

            var dialogView = GetView(viewModel);
            if (dialogView is null)
                return DialogResult.Close;

            SetStartupLocation(dialogView, dialogOwner);
            // Blocks until the window closes; the view model is disposed right after.
            ShowDialog(dialogView);

            // please call manually for closing webview2 components
            viewModel.Dispose();

            // DialogResult is read after Dispose, so a view model must keep it readable once
            // disposed. A null result maps to Close.
            var dialogResult = viewModel.DialogResult ?? DialogResult.Close;
            return dialogResult;
        }

        /// <summary>
        /// Open dialog not cached
        /// </summary>
        /// <typeparam name="TViewModel">type of the viewmodel</typeparam>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        /// <returns><see cref="Task{DialogResult}"/></returns>
        public async Task<DialogResult> OpenDialogAsync<TViewModel>(bool disposeManually = false, IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            var viewModel = GetViewModel<TViewModel>();

            // The located view model may be null; the overload below then returns Close without
            // showing anything.
            var dialogResult = await this.OpenDialogAsync(viewModel, disposeManually, dialogOwner);
            return dialogResult;
        }

        /// <summary>
        /// Not cached.
        /// </summary>
        /// <typeparam name="TViewModel">to be opened viewmodel of the view</typeparam>
        /// <param name="viewModel">injected viewmodel</param>
        /// <param name="dialogOwner">DialogOwner parent (optional)</param>
        /// <returns><see cref="Task{DialogResult}"/></returns>
        public async Task<DialogResult> OpenDialogAsync<TViewModel>(TViewModel? viewModel, bool disposeManually = false,
            IDialogOwner? dialogOwner = null)
            where TViewModel : class, IDialogViewModel
        {
            if (viewModel is null)
                return DialogResult.Close;

            var dialogView = await GetViewAsync(viewModel);
            if (dialogView is null)
                return DialogResult.Close;

            SetStartupLocation(dialogView, dialogOwner);
            // Completes only when the modal window has closed.
            await ShowDialogAsync(dialogView);

            // if not managed manually, dispose
            if (disposeManually == false)
                viewModel.Dispose();

            // With disposeManually true, the caller owns the view model and must dispose it after
            // reading the result.
            var dialogResult = viewModel.DialogResult ?? DialogResult.Close;
            return dialogResult;
        }

        #endregion IDialogManager 

        #endregion Implemented Interfaces 

        #region Settings

        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// open settings by category and section
        /// </summary>
        /// <param name="settingsCategory">selection of category</param>
        /// <param name="settingsSection">selection of section</param>
        public async Task OpenSettingsDialogAsync(SettingsCategory settingsCategory, SettingsSection? settingsSection = null)
        {
            // The view model is built directly, not located, because it takes the category and
            // section. It is disposed when the dialog closes.
            await OpenDialogAsync<SettingsViewModel>(
                new SettingsViewModel(settingsCategory, settingsSection),
                false,
                null);
        }

        #endregion Settings
        #region File/Folder Picker Dialog

        /// <summary>
        /// Get filepath by file dialog
        /// </summary>
        /// <param name="initialDirectory">initial directory of the file dialog</param>
        /// <param name="filter">
        /// filter string, e.g. "Certificates (*.pfx)|*.pfx|All files (*.*)|*.*"
        /// </param>
        /// <param name="maxFileSize">
        /// maximum allowed file size in bytes, -1 to ignore
        /// </param>
        /// <returns>
        /// filepath <see cref="string"/>, or an empty string if no
        /// file is selected/file size exceedes max file size
        /// </returns>
        public async Task<string> GetFilePathDialog(string initialDirectory, string filter, int maxFileSize = -1)
        {
            // Single selection. The dialog object is created on the calling thread but shown on
            // the dispatcher below.
            var fileDialog = new OpenFileDialog {
                Multiselect = false,
                InitialDirectory = initialDirectory, Filter = filter
            };

            // ShowDialog is true only on confirmation; cancel maps to an empty string.
            var filename = await DispatcherUtils.InvokeAsync(() =>
            {
                if (fileDialog.ShowDialog() == true)
                    return fileDialog.FileName;
                return string.Empty;
            });
            if (string.IsNullOrEmpty(filename))
                return string.Empty;
            var fileInfo1 = new FileInfo(filename);
            // -1 turns the size check off. Otherwise the file must be strictly smaller: with 1024,
            // a 1024-byte file is rejected and a 1023-byte file accepted. Any other value of 0 or
            // below rejects every file.
            return maxFileSize == -1
              ? filename
              : fileInfo1.Length < maxFileSize
                ? filename
                : string.Empty;
        }

        /// <summary>
        /// Get multiple filepaths by multiple-files dialog
        /// </summary>
        /// <param name="initialDirectory">initial directory of the file dialog</param>
        /// <param name="filter">
        /// filter string, e.g. "Sound Files (*.WAV)|*.WAV|All files (*.*)|*.*"
        /// </param>
        /// <param name="maxFileSize">
        /// maximum allowed file size in bytes for every single file, -1 to ignore
        /// </param>
        /// <returns>
        /// list of filepaths <see cref="List{T}"/> <see cref="string"/> without the files exceeding
        /// the max file size, or null if no file is selected
        /// </returns>
        public async Task<List<string>?> GetFilePathsDialog(string initialDirectory, string filter, int maxFileSize = -1)
        {
            var fileDialog = new OpenFileDialog {
                Multiselect = true,
                InitialDirectory = initialDirectory, Filter = filter
            };

            var filenames = await DispatcherUtils.InvokeAsync(() =>
            {
                if (fileDialog.ShowDialog() == true)
                    return fileDialog.FileNames;
                return Array.Empty<string>();
            });
            // Cancel returns null. If every chosen file is too large, the result is an empty list,
            // not null, so callers must handle both.
            if (filenames.Length == 0)
                return null;

            // check if max file is ignored or all files are in bounds
            var fileListResult = new List<string>();
            foreach (var filename in filenames)
            {
                if (maxFileSize == -1)
                    fileListResult.Add(filename);
                else
                {
                    // Same strict bound as the single-file picker. Oversized files are dropped
                    // silently and the rest are kept.
                    if (new FileInfo(filename).Length < maxFileSize)
                        fileListResult.Add(filename);
                }
            }

            return fileListResult;
        }

        /// <summary>
        /// Get folderpath by folder open dialog
        /// </summary>
        /// <returns><see cref="string"/></returns>
        public async Task<string> GetFolderPathDialog()
        {
            // Windows Forms dialog; anything other than OK, including cancel, yields an empty
            // string.
            var folderDialog = new FolderBrowserDialog { ShowNewFolderButton = true };

            return await DispatcherUtils.InvokeAsync(() =>
            {
                if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return string.Empty;
                return folderDialog.SelectedPath;
            });
        }

        #endregion File/Folder Picker Dialog
        #region Dialog Methods
        /// <summary>
        /// hide cached window
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        public void Hide<TViewModel>(string? contract = null)
        {
            // Hiding keeps both cache entries, so the dialog still counts as existing and TryOpen
            // activates it instead of creating a new one.
            if (_cachedViews.TryGetValue((typeof(TViewModel), contract), out var dialogView))
                dialogView.Hide();
        }

        /// <summary>
        /// close cached window
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        public void Remove<TViewModel>(string? contract = null)
        {
            if (contract == null)
            {
                // A null contract removes every cached dialog of this type, whatever its contract.
                // Both helpers copy the matching entries with ToList first, because each removal
                // changes the dictionary being enumerated and would otherwise throw.
                this.CloseViews<TViewModel>();
                this.DisposeViewModels<TViewModel>();
                return;
            }

            // try close cached view
            this.CloseView<TViewModel>(contract);

            // dispose cached viewmodel
            this.DisposeViewModel<TViewModel>(contract);
        }

        /// <summary>
        /// retrieve view in formats of different kind
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <returns>window instance of type <see cref="Window"/></returns>
        public IDialogView? GetView<TViewModel>(string? contract)
        {
            // Null when no view is cached for the key.
            return !_cachedViews.TryGetValue((typeof(TViewModel), contract), out var dialogView) ? null : dialogView;
        }

        /// <summary>
        /// dispose all model cached for the type of <see cref="TViewModel"/>
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        private void DisposeViewModels<TViewModel>()
        {
            // dispose cached viewmodels
            _cachedViewModels
                .Where(cachedView => cachedView.Key.Item1 == typeof(TViewModel))
                .ToList()
                .ForEach(x => DisposeViewModel<TViewModel>(null, x));
        }

        /// <summary>
        /// close all views cached for the type of <see cref="TViewModel"/>
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        private void CloseViews<TViewModel>()
        {
            // try close cached view
            _cachedViews
                .Where(cachedView => cachedView.Key.Item1 == typeof(TViewModel))
                .ToList()
                .ForEach(x => CloseView<TViewModel>(null, x));
        }

        /// <summary>
        /// BaseWindowService.IsExisting.
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        /// <returns>true if is existing.</returns>
        private bool IsExisting<TViewModel>(string? contract)
        {
            // Only the view model cache is checked, so a view model without a cached view still
            // counts as existing.
            return _cachedViewModels.ContainsKey((typeof(TViewModel), contract));
        }

        /// <summary>
        /// activate existing window
        /// </summary>
        /// <typeparam name="TViewModel">the vm type of the window</typeparam>
        /// <param name="viewModel">optional, replace source view model (effective set by setting its view model<see cref="IDialogView.ViewModel"/>)</param>
        /// <returns><value>true</value> if existing element was succesfully set to active, <value>false</value> otherwise</returns>
        private bool ActivateExisting<TViewModel>(TViewModel? viewModel, string? contract)
            where TViewModel : class, IDialogViewModel
        {
            // Returns false without a cached view, even if a view model is cached for the key.
            if (!_cachedViews.TryGetValue((typeof(TViewModel), contract), out var dialogView))
                return false;

            // set new viewmodel if new is specified
            if (viewModel is not null)
            {
                // The old view model is disposed and removed first so the Add below does not
                // throw. The window itself is reused.
                DisposeViewModel<TViewModel>(contract);
                dialogView.ViewModel = viewModel;

                _cachedViewModels.Add((typeof(TViewModel), contract), viewModel);
            }

            // While the application is not in the foreground the window is left as is, yet the
            // call still reports true.
            if (NativeUtils.IsApplicationActivated())
                WindowHelper.Reactivate(dialogView as Window);

            return true;
        }

        /// <summary>
        /// execute closing process of view window and remove cache
        /// </summary>
        /// <typeparam name="TViewModel">the viewmodel type of the window to be closed</typeparam>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="nullableCachedView">present cached dialog view, e.g. for enumeration action</param>
        private void CloseView<TViewModel>(string? contract, KeyValuePair<(Type, string?), IDialogView>? nullableCachedView = null)
        {
            // switch cached view or get instance
            IDialogView? dialogView;
            (Type, string?) cacheKey;
            // During CloseViews the entry is passed in and its own key is used, since the contract
            // argument is null and would not match named entries.
            if (nullableCachedView != null)
            {
                var cachedView = (KeyValuePair<(Type, string?), IDialogView>)nullableCachedView;
                dialogView = cachedView.Value;
                cacheKey = cachedView.Key;
            }
            else if (_cachedViews.TryGetValue((typeof(TViewModel), contract), out dialogView))
            {
                cacheKey = (typeof(TViewModel), contract);
            }
            else
                return;

            // check if the window is already scheduled to close
            if (dialogView is IWindow { IsClosing: true })
            {
                // A window already closing is only dropped from the cache; WPF throws when Close
                // is called while a window is closing.
                _cachedViews.Remove(cacheKey);
                return;
            }

            try
            {
                dialogView.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // The entry is removed even if Close throws, so a failed close never blocks
                // reopening the key.
                _cachedViews.Remove(cacheKey);
            }
        }

        /// <summary>
        /// execute disposing of single model and remove cache
        /// </summary>
        /// <param name="contract">to support multiple instances of the same dialog</param>
        /// <param name="nullableCachedViewModel">present cached dialog view model, e.g. for enumeration action</param>
        /// <typeparam name="TViewModel">the viewmodel type related to the placed model cache</typeparam>
        private void DisposeViewModel<TViewModel>(string? contract,
            KeyValuePair<(Type, string? contract), IDialogViewModel>? nullableCachedViewModel = null)
        {
            // switch cached view model or get instance
            IDialogViewModel? viewModel;
            (Type, string?) cacheKey;
            // As in CloseView, an entry from DisposeViewModels carries its own key.
            if (nullableCachedViewModel != null)
            {
                var cachedViewModel = (KeyValuePair<(Type, string?), IDialogViewModel>)nullableCachedViewModel;
                viewModel = cachedViewModel.Value;
                cacheKey = cachedViewModel.Key;
            }
            else if (_cachedViewModels.TryGetValue((typeof(TViewModel), contract), out viewModel))
            {
                cacheKey = (typeof(TViewModel), contract);
            }
            else
                return;

            try
            {
                viewModel.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // Removed even when Dispose throws, keeping the two caches in step.
                _cachedViewModels.Remove(cacheKey);
            }
        }

        /// <summary>
        /// get viewmodel of instance <see cref="IDialogViewModel"/>
        /// </summary>
        /// <typeparam name="TViewModel">the viewmodel type related to the placed model cache</typeparam>
        /// <returns></returns>
        private static TViewModel? GetViewModel<TViewModel>()
        {
            return Locator.Current.GetService<TViewModel>();
        }

        /// <summary>
        /// get view of instance <see cref="IDialogView"/>
        /// </summary>
        /// <typeparam name="TViewModel">the viewmodel type related to <see cref="viewModel"/></typeparam>
        /// <param name="viewModel">to be set viewmodel of instance <see cref="IDialogViewModel"/></param>
        /// <returns>view of instance <see cref="IDialogView"/></returns>
        private static IDialogView? GetView<TViewModel>(TViewModel viewModel) where TViewModel : class, IDialogViewModel
        {
            // Views are WPF objects with thread affinity, so they are resolved and bound on the
            // dispatcher. ViewLocatorEx is asked first, with ReactiveUI's ViewLocator as the
            // fallback.
            return DispatcherUtils.Invoke(() =>
            {
                var dialogView = ViewLocatorEx.Current.ResolveView(viewModel) ??
                                 ViewLocator.Current.ResolveView(viewModel);

                if (dialogView is null)
                    return null;

                dialogView.ViewModel = viewModel;
                // The resolved view must implement IDialogView, otherwise this cast throws.
                return (IDialogView)dialogView;
            });
        }

        /// <summary>
        /// get view of instance <see cref="IDialogView"/> asynchronously
        /// </summary>
        /// <typeparam name="TViewModel">the viewmodel type related to <see cref="viewModel"/></typeparam>
        /// <param name="viewModel">to be set viewmodel of instance <see cref="IDialogViewModel"/></param>
        /// <returns>view of instance <see cref="IDialogView"/></returns>
        private static async Task<IDialogView?> GetViewAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IDialogViewModel
        {
            return await DispatcherUtils.InvokeAsync(() =>
            {
                var dialogView = ViewLocatorEx.Current.ResolveView(viewModel) ??
                                 ViewLocator.Current.ResolveView(viewModel);

                if (dialogView is null)
                    return null;

                dialogView.ViewModel = viewModel;
                return (IDialogView)dialogView;
            });
        }

        /// <summary>
        /// set owner/startup location of newly opened window
        /// </summary>
        /// <param name="dialogView">the new window</param>
        /// <param name="dialogOwner">specific dialog owner</param>
        /// <param name="setOwnerFallback">
        /// set main window as dialog owner as fallback - if no active owner
        /// window is available
        /// </param>
        /// <param name="startupOnMainWindowScreen">startup window on display where main window is opened</param>
        ///  <param name="startupDistance">distance between owner window and new window if window is startuped on the main window screen</param>
        private static void SetStartupLocation(IDialogView dialogView, IDialogOwner? dialogOwner, bool setOwnerFallback = true,
          bool startupOnMainWindowScreen = false, int startupDistance = 50)
        {
            DispatcherUtils.Invoke(() =>
            {
                var mainWindow = WindowHelper.MainWindow;
                // An explicit owner always wins. The main window is used only when
                // setOwnerFallback is true.
                var ownerWindow = dialogOwner?.Window ?? (setOwnerFallback ? mainWindow : null);
                if (startupOnMainWindowScreen)
                {
                    // No Owner is set in this branch. The window is placed 50 units from the main
                    // window's top-left corner, or from its screen's when the main window is not
                    // in normal state.
                    dialogView.WindowStartupLocation = WindowStartupLocation.Manual;

                    // Left and Top of a maximized or minimized window give its restored position,
                    // not where it appears. Example: a normal main window at (100, 200) puts the
                    // dialog at (150, 250).
                    if (mainWindow!.WindowState == WindowState.Normal)
                    {
                        dialogView.Left = mainWindow.Left + startupDistance;
                        dialogView.Top = mainWindow.Top + startupDistance;
                    }
                    else
                    {
                        var mainWindowScreen = WindowHelper.MainWindowScreen;
                        dialogView.Left = mainWindowScreen!.Bounds.Left + startupDistance;
                        dialogView.Top = mainWindowScreen.Bounds.Top + startupDistance;
                    }
                }
                else if (dialogOwner is not null || IsWindowVisible(mainWindow) && IsViewWindow(dialogView, mainWindow) == false)
                {
                    // A window cannot own itself, so the main window is used as owner only when it
                    // is visible and is not the dialog being placed.
                    dialogView.Owner = ownerWindow;
                    dialogView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    // No usable owner, so the dialog is centred on the screen.
                    dialogView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                if (dialogView is IRepositionableDialogView repositionableDialogView)
                {
                    // Runs after every placement branch and receives the computed owner, which may
                    // be null and is passed even where Owner was left unset.
                    repositionableDialogView.Reposition(ownerWindow);
                }
            });
        }

        /// <summary>
        /// show view by <see cref="IDialogView.Show"/>
        /// </summary>
        /// <param name="dialogView">view of instance <see cref="IDialogView"/></param>
        private static void Show(IDialogView dialogView)
        {
            // Show returns at once; ShowDialog below blocks until the window closes.
            DispatcherUtils.Invoke(dialogView.Show);
        }

        /// <summary>
        /// show view by <see cref="IDialogView.Show"/> asynchronously
        /// </summary>
        /// <param name="dialogView">view of instance <see cref="IDialogView"/></param>
        /// <returns><see cref="Task{TResult}"/></returns>
        private static async Task ShowAsync(IDialogView dialogView)
        {
            await DispatcherUtils.InvokeAsync(dialogView.Show);
        }

        /// <summary>
        /// show view by <see cref="IDialogView.ShowDialog"/>>
        /// </summary>
        /// <param name="dialogView">view of instance <see cref="IDialogView"/></param>
        private static void ShowDialog(IDialogView dialogView)
        {
            DispatcherUtils.Invoke(dialogView.ShowDialog);
        }

        /// <summary>
        /// show view by <see cref="IDialogView.ShowDialog"/> asynchronously
        /// </summary>
        /// <param name="dialogView">view of instance <see cref="IDialogView"/></param>
        /// <returns><see cref="Task{TResult}"/></returns>
        private static async Task ShowDialogAsync(IDialogView dialogView)
        {
            await DispatcherUtils.InvokeAsync(dialogView.ShowDialog);
        }

        /// <summary>
        /// BaseWindowService.IsWindowVisible.
        /// </summary>
        /// <param name="window">to be checked WPF window</param>
        /// <returns>true if window is visible.</returns>
        private static bool IsWindowVisible(Window window)
        {
            // A null window counts as not visible.
            return window?.IsVisible ?? false;
        }

        /// <summary>
        /// BaseWindowService.IsViewWindow.
        /// </summary>
        /// <param name="view">to be checked WPF window</param>
        /// <param name="window">to be checked WPF window</param>
        /// <returns>true if window is visible.</returns>
        private static bool IsViewWindow(IDialogView view, Window window)
        {
            // Reference identity: true only when the view is the window itself.
            return ReferenceEquals(window, view);
        }

        #endregion Dialog Methods 
    }
}
