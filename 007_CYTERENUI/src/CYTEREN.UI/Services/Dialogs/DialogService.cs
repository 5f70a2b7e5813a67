/*
 * Opens, tracks and closes WPF windows for view models, each keyed by a contract string. The
 * public Show, ShowDialog and ShowCustom entry points first try to bring back a window already
 * cached under the contract. Otherwise they resolve a view model through Splat and a view through
 * a view locator, build or cast a Window, wire its close events and cache it. The window's Closed
 * handler later disposes the view model and drops the cache entry. Two dictionaries hold the
 * shared state: contract to window, and view-model type to the contracts opened for it. The main
 * window is exposed with replayed change, deactivation and first-render streams, a floating call
 * manager window follows the main window's position, and the file and folder pickers add optional
 * extension and size checks.
 */
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using CYTEREN.UI.Views;
using CYTEREN.UI.Views.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using CYTEREN.Utils.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IDialogViewModel = CYTEREN.UI.ViewModels.Dialogs.Base.IDialogViewModel;

namespace CYTEREN.UI.Services.Dialogs;

/// <summary>
/// Owns both caches, so every open, close and hide must go through one instance of this class for
/// the lookups by contract to stay accurate.
/// </summary>
public class DialogService : IDialogService
{
    /// <summary>
    /// Buffer size 1 replays only the most recent main window to each new subscriber, so a
    /// subscriber that arrives late still gets the current window.
    /// </summary>
    private readonly ReplaySubject<Window> _mainWindowChangedSubject = new(bufferSize: 1);
    /// <summary>
    /// Fed by the constructor pipeline. Replays the last deactivation of the current main window to
    /// subscribers that arrive later.
    /// </summary>
    private readonly ReplaySubject<Unit> _mainWindowDeactivatedChangedSubject = new(bufferSize: 1);
    /// <summary>
    /// Fed by the constructor pipeline. Replays the most recent first-render signal, so a late
    /// subscriber still learns that the main window is ready.
    /// </summary>
    private readonly ReplaySubject<Unit> _mainWindowReadyChangedSubject = new(bufferSize: 1);

    /// <summary>
    /// Contract to window. An entry lives from CacheView until Close, CloseAll or the window's
    /// Closed handler removes it, and while it exists TryActivateExisting stops a second window
    /// from opening for that contract.
    /// </summary>
    private readonly ConcurrentDictionary<string, Window> _cachedViews = new();
    /// <summary>
    /// View-model type to the contracts cached with it. The sets are changed in place by CacheView
    /// and RemoveCachedView, and a type's key stays even after its set becomes empty.
    /// </summary>
    private readonly ConcurrentDictionary<Type, HashSet<string>> _viewModelAssignments = new();

    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    public DialogService()
    {
        // Switch unsubscribes from the previous window whenever a new main window is published, so
        // only the current main window's Deactivated events reach the subject.
        this.MainWindowChanged
            .Select(window => Observable.FromEventPattern(
                    h => window.Deactivated += h,
                    h => window.Deactivated -= h)
                .Select(_ => Unit.Default))
            .Switch().Subscribe(_mainWindowDeactivatedChangedSubject);

        // Take(1) yields at most one ready signal per main window, on its first ContentRendered.
        // If the main window is replaced before it renders, Switch drops that window's pending
        // subscription.
        this.MainWindowChanged
            .Select(window => Observable.FromEventPattern(
                    h => window.ContentRendered += h,
                    h => window.ContentRendered -= h)
                .Take(1) // FIRE ONLY FIRST OCCURRENCE
                .Select(_ => Unit.Default))
            .Switch().Subscribe(_mainWindowReadyChangedSubject);
    }

    /// <summary>
    /// Builds the call manager window without showing it and returns true when it already exists or
    /// was created. It returns false when the view model or the view cannot be resolved.
    /// ShowCallManagerView only reads the cache, so this must run first.
    /// </summary>
    public bool TryCreateCallManagerView(Func<Point> calculatePosition)
    {
        this._logger.Trace("Create call manager view");
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryGetCachedView("FloatingCallManagerViewModel", out var viewCached))
        {
            this._logger.Trace("Call manager view already exists");
            
            return true;
        }

        // RESOLVE VIEW MODEL
        if (!this.TryResolveViewModel(out FloatingCallManagerViewModel? viewModel))
            return false;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return false;

        // Unlike the dialog paths, the resolved view is itself the window and is not hosted inside
        // a frame. The cast below throws InvalidCastException if the view is not a Window.
        view!.ViewModel = viewModel;

        Window dialogView = (Window)view;
        // Falls back to MainWindow when no owner is given. The Closing handler later sets focus
        // back on this owner.
        dialogView.Owner = this.DetermineOwner(dialogView, owner: null, useOwnerFallback: true);

        // The handlers are attached before PreloadWindow creates the window handle, because
        // creating that handle raises SourceInitialized, which triggers the first positioning.
        this.RegisterCallManagerEvents(dialogView, calculatePosition);

        // ADD TO CACHE
        this.CacheView<FloatingCallManagerViewModel>("FloatingCallManagerViewModel", dialogView);

        // PRELOAD WINDOW
        this.PreloadWindow(dialogView);

        return true;
    }

    /// <summary>
    /// Logs a warning and does nothing if TryCreateCallManagerView has not run. Otherwise it shows
    /// the window and fades its opacity from 0 to 1 over 0.2 seconds.
    /// </summary>
    public void ShowCallManagerView(Func<Point> calculatePosition)
    {
        if (!this.TryGetCachedView("FloatingCallManagerViewModel", out Window? view))
        {
            this._logger.Warn("Can't show call manager view, because it's not created yet");
            return;
        }

        // ANIMATION FADE-IN
        DoubleAnimation opacityAnimation = new()
        {
            Duration = TimeSpan.FromSeconds(0.2),
            From = 0.0,
            To = 1.0,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
        };

        // SHOW
        view.Show();

        // Queued rather than run here, so the position is calculated after Show returns and after
        // dispatcher work of higher priority, including layout, has finished.
        this.ScheduleUpdateWindowPosition(view, calculatePosition);

        // START ANIMATION
        view.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
    }

    /// <summary>
    /// Fades the window from 1 to 0 over 0.2 seconds and then hides it. The window stays cached,
    /// and a later ShowCallManagerView starts a new 0 to 1 animation that replaces the opacity of 0
    /// held at the end of this one.
    /// </summary>
    public void HideCallManagerView()
    {
        if (!this.TryGetCachedView("FloatingCallManagerViewModel", out Window? view))
        {
            this._logger.Trace("Can't hide call manager view, because it's not created yet");
            return;
        }

        // ANIMATION FADE-OUT
        DoubleAnimation fadeAnimation = new()
        {
            Duration = TimeSpan.FromSeconds(0.2),
            From = 1.0,
            To = 0.0,
            
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
        };

        // Declared first and assigned next so the lambda can refer to itself and detach from the
        // animation after it has run once.
        EventHandler animCompletedEventHandler = null!;
        animCompletedEventHandler = (_, _) =>
        {
            // Hide rather than Close, so the window and its cache entry survive for the next show.
            view.Hide();

            fadeAnimation.Completed -= animCompletedEventHandler;
        };

        fadeAnimation.Completed += animCompletedEventHandler;

        // START ANIMATION
        view.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
    }

    /// <summary>
    /// Keeps the call manager placed relative to the main window. The position is recalculated once
    /// on SourceInitialized and again on every move or resize of the main window. The handlers on
    /// the main window are removed when the call manager starts closing.
    /// </summary>
    private void RegisterCallManagerEvents(Window window, Func<Point> calculatePosition)
    {
        // POSITION CALL MANAGER WHEN WINDOW LOADED
        EventHandler sourceInitializedEventHandler = default!;
        sourceInitializedEventHandler = (_, _) =>
        {
            this.ScheduleUpdateWindowPosition(window, calculatePosition);

            // unregister
            window.SourceInitialized -= sourceInitializedEventHandler;
        };
        window.SourceInitialized += sourceInitializedEventHandler;

        // UPDATE POSITION WHEN MAIN WINDOW MOVED
        EventHandler locationChangedEventHandler = (_, _) => this.ScheduleUpdateWindowPosition(window, calculatePosition);
        // Attached to the window that MainWindow returns at registration time.
        this.MainWindow.LocationChanged += locationChangedEventHandler;

        // UPDATE POSITION WHEN SIZE CHANGED
        SizeChangedEventHandler sizeChangedEventHandler = (_, _) => this.ScheduleUpdateWindowPosition(window, calculatePosition);
        this.MainWindow.SizeChanged += sizeChangedEventHandler;

        // DE-REGISTER STUFF ON CLOSE
        CancelEventHandler closingEventHandler = default!;
        // Detaches all the handlers on the main window, so a closed call manager no longer
        // receives position updates.
        closingEventHandler = (_, _) =>
        {
            // set focus on owner in case dialogs were closed.
            window.Owner.SetFocus(forceActivate: true);

            // unregister
            this.MainWindow.LocationChanged -= locationChangedEventHandler;
            this.MainWindow.SizeChanged -= sizeChangedEventHandler;

            // unregister
            window.Closing -= closingEventHandler;
        };
        window.Closing += closingEventHandler;
    }

    /// <summary>
    /// Each event queues its own update, and nothing merges updates. Loaded priority sits below
    /// render and data binding, so calculatePosition sees the main window's bounds after layout.
    /// </summary>
    private void ScheduleUpdateWindowPosition(Window window, Func<Point> calculatePosition)
    {
        window.Dispatcher.InvokeAsync(() => this.UpdateWindowPosition(window, calculatePosition), DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Leaves the window where it is when either coordinate is NaN. Otherwise it shifts the window
    /// 12 units left and up, and down by the title bar height. Example: a point of (500, 300) gives
    /// Left 488 and Top 288 plus the title bar height.
    /// </summary>
    private void UpdateWindowPosition(Window window, Func<Point> calculatePosition)
    {
        if (window == null)
            return;

        Point position = calculatePosition();
        if (double.IsNaN(position.X) || double.IsNaN(position.Y)) 
            return;

        this._logger.Trace($"Calculated window position to {position.X}x{position.Y}");

        window.Left = position.X - 12;
        window.Top = position.Y + FullView.TitleBarHeight - 12;
    }

    /// <summary>
    /// Uses the screen that holds the main window once its handle exists. Otherwise, for example
    /// before the handle is created, it uses the primary screen.
    /// </summary>
    private ScreenHelper   MainWindowScreen  => this.MainWindowHandle != IntPtr.Zero ? ScreenHelper.FromHandle(this.MainWindowHandle) : ScreenHelper.PrimaryScreen;
    /// <summary>
    /// Goes through DispatcherUtils.Invoke to read the handle of the main window. The handle is
    /// zero when there is no main window or when its handle has not been created yet.
    /// </summary>
    public nint            MainWindowHandle  => DispatcherUtils.Invoke(() => this.MainWindow != null ? new WindowInteropHelper(this.MainWindow).Handle : IntPtr.Zero);

    public Window     MainWindow {
        // The null-forgiving operator only silences the compiler; the value can still be null at
        // runtime, which Reactivate and PreloadWindow check.
        get => Application.Current.MainWindow!;
        set
        {
            // Published before the assignment, so subscribers that run synchronously inside OnNext
            // still read the previous window from the getter.
            _mainWindowChangedSubject.OnNext(value);
            Application.Current.MainWindow = value;
        }
    }

    public IObservable<Window> MainWindowChanged          => _mainWindowChangedSubject.AsObservable();
    public IObservable<Unit>   MainWindowDeactivatedChanged => _mainWindowDeactivatedChangedSubject.AsObservable();
    public IObservable<Unit>   MainWindowReadyChanged     => _mainWindowReadyChangedSubject.AsObservable();

    /// <summary>
    /// Opens a modal window and blocks until it closes, reporting the result only through
    /// closedCallback. If the contract is already open, that window is activated and the callback
    /// is never invoked. isCentered overrides the startup position with Center.
    /// </summary>
    public void ShowDialog<TViewModel>(string contract, Action<bool?> closedCallback, Window? owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None, bool isCentered = false, bool hideMainWindow = false) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(contract))
            return;

        // RESOLVE VIEW MODEL
        if (!this.TryResolveViewModel(out TViewModel viewModel))
            return;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor view))
            return;

        this.ShowDialog(viewModel, view, contract, closedCallback, owner, useOwnerFallback, isCentered ? ScreenPosition.Center : startupPositionOnMainScreen, hideMainWindow);
    }

    /// <summary>
    /// Returns the DialogResult. It also returns null when the contract was already open or no view
    /// could be resolved, which cannot be told apart from a dialog closed without a result.
    /// </summary>
    public bool? ShowDialog<TViewModel>(TViewModel viewModel, string contract, Action<bool?> closedCallback, Window? owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None, bool isCentered = false, bool hideMainWindow = false) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(contract))
            return null;

        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return null;

        return this.ShowDialog(viewModel, view, contract, closedCallback, owner, useOwnerFallback, isCentered ? ScreenPosition.Center : startupPositionOnMainScreen, hideMainWindow);
    }

    /// <summary>
    /// Opens a window that is not modal and returns at once; the window stays cached until it
    /// closes.
    /// </summary>
    public void Show<TViewModel>(string contract, Window? owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(contract))
            return;

        // RESOLVE VIEW MODEL
        if (!this.TryResolveViewModel(out TViewModel viewModel))
            return;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return;

        this.Show(viewModel, view, contract, owner, useOwnerFallback, startupPositionOnMainScreen);
    }

    /// <summary>
    /// viewModelKey serves as the contract for the cache and for the check for an existing window.
    /// </summary>
    public void Show<TViewModel>(TViewModel viewModel, string viewModelKey, Window? owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(viewModelKey))
            return;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return;

        this.Show(viewModel, view, viewModelKey, owner, useOwnerFallback, startupPositionOnMainScreen);
    }

    /// <summary>
    /// A null view model shows a modal error message with fallbackMessage instead of a window.
    /// ShowMessage blocks until that message is closed.
    /// </summary>
    public void Show<TViewModel>(TViewModel viewModel, string contract, string fallbackMessage, Window? owner = null, bool useOwnerFallback = true, ScreenPosition startupPositionOnMainScreen = ScreenPosition.None) where TViewModel : IDialogViewModel
    {
        if(viewModel == null)
            this.ShowMessage(LocalizationResource.CommonError, fallbackMessage, owner, LocalizationResource.ButtonSubmit, LocalizationResource.CommonCancel, showCancelBtn: false);
        else
            this.Show(viewModel, contract, owner, useOwnerFallback, startupPositionOnMainScreen);
    }

    /// <summary>
    /// The resolved view is itself the window, without a frame or owner. When requested, its bounds
    /// are set to the work area of the main window's screen.
    /// </summary>
    public void ShowCustom<TViewModel>(string contract, bool setToForeground, bool openOnMainWindowScreen) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(contract))
            return;

        // RESOLVE VIEW MODEL
        if (!this.TryResolveViewModel(out TViewModel viewModel))
            return;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return;

        this.Show(viewModel, view, contract, setToForeground, openOnMainWindowScreen, dismissOnBackgroundClick: false);
    }

    public void ShowCustom<TViewModel>(TViewModel viewModel, string contract, bool setToForeground, bool openOnMainWindowScreen, bool dismissOnBackgroundClick = false) where TViewModel : IDialogViewModel
    {
        // IF WINDOW WITH CONTRACT ALREADY EXISTS
        if (this.TryActivateExisting(contract))
            return;

        // RESOLVE VIEW
        if (!this.TryResolveView(viewModel, out IViewFor? view))
            return;

        this.Show(viewModel, view, contract, setToForeground, openOnMainWindowScreen, dismissOnBackgroundClick);
    }

    /// <summary>
    /// Null submit or cancel text falls back to the localized defaults. Every message shares the
    /// contract "MessageViewModel", so while one is open a second call activates the first one and
    /// returns null.
    /// </summary>
    public bool? ShowMessage(string header, string message, Window owner, string submitText, string cancelBtnText, bool showCancelBtn)
    {
        MessageViewModel vm = new()
        {
            Header          = header,
            Text            = message,
            SubmitText      = submitText ?? LocalizationResource.ButtonSubmit,
            CancelText      = cancelBtnText ?? LocalizationResource.CommonCancel,
            ShowCancelButton = showCancelBtn,
        };

        // Passing a null callback is accepted because RegisterEvents invokes it with a
        // null-conditional call.
        return this.ShowDialog(vm, "MessageViewModel", closedCallback: null!, owner,
                               useOwnerFallback: true,
                               startupPositionOnMainScreen: ScreenPosition.None);
    }

    public bool TryGetCachedView(string contract, out Window? view)
    {
        return this._cachedViews.TryGetValue(contract, out view);
    }

    public bool IsViewCached(string contract)
    {
        return this._cachedViews.ContainsKey(contract);
    }

    /// <summary>
    /// Does nothing when the contract is not cached. The finally block removes the entry even when
    /// Close throws. The Closed handler may remove it again, which is harmless because TryRemove
    /// ignores missing keys.
    /// </summary>
    public void Close(string contract)
    {
        if (!this.TryGetCachedView(contract, out Window? dialogView))
            return;

        try
        {
            this._logger.Debug($"Close dialog of contract {contract}");
            dialogView!.Close();
        }
        catch (InvalidOperationException)
        {
            // WPF throws InvalidOperationException when Close is called on a window that is
            // already closing.
            this._logger.Debug($"Closing the dialog with contract {contract} failed.");
            // when call this method in OnClose
        }
        finally
        {
            this.RemoveCachedView(contract);
        }
    }

    /// <summary>
    /// Closes every cached window whose contract is not in exceptContracts. The enumerator of
    /// ConcurrentDictionary allows the removals made during this loop. A null exceptContracts makes
    /// Contains throw as soon as one view is cached.
    /// </summary>
    public void CloseAll(string[] exceptContracts)
    {
        foreach ((string contract, Window dialogView) in this._cachedViews)
        {
            if (exceptContracts.Contains(contract))
                continue;

            try
            {
                this._logger.Debug($"Close dialog of contract {contract}");
                dialogView.Close();
            }
            catch (InvalidOperationException)
            {
                this._logger.Debug($"Closing the dialog with contract {contract} failed.");
                // when call this method in OnClose
            }
            finally
            {
                this.RemoveCachedView(contract);
            }
        }
    }

    /// <summary>
    /// Matches only contracts cached with exactly T as the type argument, because the lookup uses
    /// typeof(T) as its key. If no window was ever cached for T, it does nothing.
    /// </summary>
    public void CloseAll<T>()
    {
        if (!this._viewModelAssignments.TryGetValue(typeof(T), out HashSet<string>? contracts))
            return;

        foreach ((string contract, Window dialogView) in this._cachedViews)
        {
            // contracts is the live set that RemoveCachedView shrinks during this loop, but each
            // contract is checked before its own removal.
            if (!contracts.Contains(contract))
                continue;

            try
            {
                this._logger.Debug($"Close dialog of contract {contract}");
                dialogView.Close();
            }
            catch (InvalidOperationException)
            {
                this._logger.Debug($"Closing the dialog with contract {contract} failed.");
                // when call this method in OnClose
            }
            finally
            {
                this.RemoveCachedView(contract);
            }
        }
    }

    /// <summary>
    /// Keeps the cache entry, so a later Show or ShowDialog for the same contract shows this window
    /// again through TryActivateExisting.
    /// </summary>
    public void Hide(string contract)
    {
        if (!this.TryGetCachedView(contract, out Window? dialogView)) 
            return;

        dialogView!.Hide();
    }

    /// <summary>
    /// Returns an empty string on cancel or when the file is too large. While the dialog is open,
    /// the FileOk handler rejects any file whose extension is not listed in the filter, which keeps
    /// the dialog open.
    /// </summary>
    public string GetFilePathDialog(string initialDirectory, string? filter = null, int maxFileSize = -1)
    {
        Microsoft.Win32.OpenFileDialog fileDialog = new()
        {
            Multiselect      = false,
            InitialDirectory = initialDirectory,
            Filter           = filter,
        };

        // CHECK FILTER
        CancelEventHandler closingEventHandler = (_, e) =>
        {
            if (string.IsNullOrEmpty(filter))
                return;

            // Captures each run of "*.ext" patterns that follows a '|'. Example:
            // "Images|*.png;*.jpg|All|*.*" yields "*.png;*.jpg", while "*.*" does not match
            // because the extension must be alphanumeric.
            MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(filter, @"\|(?<extensions>(?:\*\.[a-zA-Z0-9]+(?:;)*)+)");

            var currentSelectedExt = Path.GetExtension(fileDialog.FileName);

            List<string> allowedExtensions = [];
            foreach (Match match in matches)
            {
                var extDefType = match.Groups["extensions"].Value;
                // Trimming the asterisks turns "*.png" into ".png", the form Path.GetExtension
                // returns, and the comparison below ignores case.
                allowedExtensions.AddRange(extDefType.Split(';').Select(ext => ext.Trim('*')));
            }

            if (!allowedExtensions.Contains(currentSelectedExt, StringComparer.OrdinalIgnoreCase))
                e.Cancel = true;
        };

        fileDialog.FileOk += closingEventHandler;

        var filePath = fileDialog.ShowDialog() == true ? fileDialog.FileName : string.Empty;

        fileDialog.FileOk -= closingEventHandler;

        if (string.IsNullOrEmpty(filePath))
            return string.Empty;

        FileInfo fileInfo = new(filePath);
        // -1 means no limit. Otherwise the size must be strictly below the limit. Example: with a
        // limit of 1024, a file of 1023 bytes passes and one of 1024 bytes is rejected.
        if (maxFileSize != -1)
        {
            if (fileInfo.Length < maxFileSize)
            {
                return filePath;
            }

            // TO BIG TO USE
            return string.Empty;
        }

        return filePath;
    }

    /// <summary>
    /// Returns null on cancel. Files at or above maxFileSize are dropped without notice, so the
    /// list can be empty when every selected file is too large.
    /// </summary>
    public List<string>? GetFilePathsDialog(string initialDirectory, string filter, int maxFileSize = -1)
    {
        Microsoft.Win32.OpenFileDialog fileDialog = new()
        {
            Multiselect      = true,
            InitialDirectory = initialDirectory,
            Filter           = filter,
        };

        var filePaths = fileDialog.ShowDialog() == true ? fileDialog.FileNames : [];
        if (filePaths.Length == 0)
            return null;

        List<string> files = [];

        foreach (var filePath in filePaths)
        {
            if (maxFileSize == -1)
                files.Add(filePath);
            else
            {
                FileInfo fileInfo = new(filePath);
                if (fileInfo.Length < maxFileSize)
                {
                    files.Add(filePath);
                }
            }
        }

        return files;
    }

    public string GetFolderPathDialog()
    {
        Microsoft.Win32.OpenFolderDialog folderDialog = new()
        {
            Multiselect = false,
        };

        // Returns an empty string when the dialog is cancelled.
        return folderDialog.ShowDialog() is true ? folderDialog.FolderName : string.Empty;
    }

    /// <summary>
    /// Returns true once an existing window for the contract is visible, restored and activated,
    /// and every caller stops there instead of opening a second window.
    /// </summary>
    private bool TryActivateExisting(string contract)
    {
        if (!this.TryGetCachedView(contract, out Window? dialogView))
            return false;

        if (!dialogView!.IsVisible)
            dialogView.Show();

        if (dialogView.WindowState == WindowState.Minimized)
            SystemCommands.RestoreWindow(dialogView);

        dialogView.Activate();

        return true;
    }

    /// <summary>
    /// Returns false and logs a warning when Splat's Locator has no registration that yields a
    /// non-null instance.
    /// </summary>
    private bool TryResolveViewModel<TViewModel>(out TViewModel? viewModel)
    {
        this._logger.Trace($"Try resolve ViewModel for type {typeof(TViewModel)}");
        viewModel = Locator.Current.GetService<TViewModel>();
        if (viewModel != null)
            return true;

        this._logger.Warn($"ViewModel of type {typeof(TViewModel)} could not be resolved");
        return false;
    }

    /// <summary>
    /// Returns false for a null view model. Otherwise ViewLocatorEx is tried first when it is set
    /// and returns a view, and ReactiveUI's ViewLocator is the fallback.
    /// </summary>
    private bool TryResolveView<TViewModel>(TViewModel viewModel, out IViewFor? view)
    {
        this._logger.Trace($"Try resolve View for type {typeof(TViewModel)}");
        view = null;

        if (viewModel == null)
        {
            return false;
        }

        view = ViewLocatorEx.Current?.ResolveView(viewModel) ?? ViewLocator.Current.ResolveView(viewModel);

        if (view != null)
            return true;

        this._logger.Warn($"View of type {typeof(TViewModel)} could not be resolved");
        return false;
    }

    /// <summary>
    /// Hosts the view inside a frame window and shows it modally. With hideMainWindow set, the main
    /// window is hidden for as long as the dialog runs and is brought back in the finally block,
    /// even if the dialog throws.
    /// </summary>
    private bool? ShowDialog<TViewModel>(
        TViewModel viewModel,
        IViewFor view,
        string contract,
        Action<bool?> closedCallback,
        Window? owner,
        bool useOwnerFallback,
        ScreenPosition mainViewScreenPosition,
        bool hideMainWindow) where TViewModel : IDialogViewModel
    {
        Window dialogView = this.CreateDialogView(viewModel, owner, useOwnerFallback, mainViewScreenPosition);

        // Registered before ShowDialog because ShowDialog blocks until the window has closed.
        this.RegisterEvents(viewModel, contract, closedCallback, dialogView, isDialog: true);

        view.ViewModel = viewModel;
        dialogView.Content = view;

        // Cached before the modal loop starts, so a request for the same contract made during the
        // loop reaches TryActivateExisting instead of opening a duplicate.
        this.CacheView<TViewModel>(contract, dialogView);

        this._logger.Debug($"Show dialog of contract {contract}");
        if (!hideMainWindow)
            return dialogView.ShowDialog();

        this.MainWindow.Hide();
        try
        {
            return dialogView.ShowDialog();
        }
        finally
        {
            this.Reactivate(this.MainWindow);
        }
    }

    /// <summary>
    /// Same setup as the modal path but without a callback. Show returns at once and the window is
    /// tracked until its Closed handler runs.
    /// </summary>
    private void Show<TViewModel>(
        TViewModel viewModel,
        IViewFor view,
        string contract,
        Window? owner,
        bool useOwnerFallback,
        ScreenPosition mainViewScreenPosition) where TViewModel : IDialogViewModel
    {
        Window dialogView = this.CreateDialogView(viewModel, owner, useOwnerFallback, mainViewScreenPosition);

        this.RegisterEvents(viewModel, contract, closedCallback: null, dialogView, isDialog: false);

        view.ViewModel = viewModel;
        dialogView.Content = view;

        this.CacheView<TViewModel>(contract, dialogView);

        this._logger.Debug($"Show window of contract {contract}");
        dialogView.Show();
    }

    /// <summary>
    /// Uses the view itself as the window, so it gets no frame type, no dialog properties and no
    /// owner. The cast throws if the view is not a Window.
    /// </summary>
    private void Show<TViewModel>(TViewModel viewModel, IViewFor view, string contract, bool setToForeground,
        bool openOnMainWindowScreen, bool dismissOnBackgroundClick) where TViewModel : IDialogViewModel
    {
        var dialogView = (Window)view;

        this.RegisterEvents(viewModel, contract, closedCallback: null, dialogView, isDialog: false);

        if (dismissOnBackgroundClick)
            this.RegisterDismissOnBackgroundClick(dialogView);

        view.ViewModel = viewModel;

        this.CacheView<TViewModel>(contract, dialogView);

        if (openOnMainWindowScreen)
        {
            var screenRect = this.MainWindowScreen.WpfWorkingArea;
            dialogView.WindowStartupLocation = WindowStartupLocation.Manual;
            // Set to Normal before the bounds are assigned, so the window takes the explicit
            // work-area size instead of a maximized state.
            dialogView.WindowState = WindowState.Normal;
            dialogView.Left        = screenRect.Left;
            dialogView.Top         = screenRect.Top;
            dialogView.Width       = screenRect.Width;
            dialogView.Height      = screenRect.Height;
        }

        this._logger.Debug($"Show window of contract {contract}");
        dialogView.Show();

        // Activates the main window after showing, not the new window.
        if (setToForeground)
            this.Reactivate(MainWindow);
    }

    /// <summary>
    /// Closes the window when it loses activation, for example after a click on another window.
    /// Deactivation is ignored while the window owns other windows, such as a message it opened.
    /// </summary>
    private void RegisterDismissOnBackgroundClick(Window window)
    {
        // A CLICK OUTSIDE THE WINDOW DEACTIVATES IT; ITS OWN MESSAGES (OWNED WINDOWS) DO NOT DISMISS IT
        EventHandler deactivatedEventHandler = (_, _) =>
        {
            if (window.OwnedWindows.Count > 0)
                return;

            // Posted to the dispatcher instead of closing inside the Deactivated handler, so the
            // close runs after that event has finished.
            window.Dispatcher.InvokeAsync(window.Close);
        };
        window.Deactivated += deactivatedEventHandler;

        EventHandler closedEventHandler = null!;
        // Detaches both handlers once the window has closed.
        closedEventHandler = (_, _) =>
        {
            window.Deactivated -= deactivatedEventHandler;
            window.Closed -= closedEventHandler;
        };
        window.Closed += closedEventHandler;
    }

    private void Reactivate(Window window)
    {
        if (window == null)
            return;

        if (!window.IsVisible)
            window.Show();

        if (window.WindowState == WindowState.Minimized)
            SystemCommands.RestoreWindow(window);

        window.TryActivateWindow();
    }

    /// <summary>
    /// Picks the frame type and applies the optional properties before the startup location,
    /// because Center reads the Width and Height those properties may set.
    /// </summary>
    private Window CreateDialogView<TViewModel>(
        TViewModel viewModel,
        Window? owner,
        bool useOwnerFallback,
        ScreenPosition mainViewScreenPosition) where TViewModel : IDialogViewModel
    {
        DialogType dialogType = viewModel.DialogType;
        DialogProperties? dialogProperties = viewModel.DialogProperties;
        
        Window dialogView = this.CreateDialogView(dialogType);

        this.SetDialogProperties(dialogProperties, dialogView);

        Window? dialogOwner = this.DetermineOwner(dialogView, owner, useOwnerFallback);

        this.SetStartupLocation(dialogView, dialogOwner, mainViewScreenPosition);

        return dialogView;
    }

    /// <summary>
    /// Connects the view model and the window. RequestClose closes the window, Closing sets focus
    /// back on the owner, and Closed invokes the callback, disposes the view model, drops the cache
    /// entry and detaches the handlers.
    /// </summary>
    private void RegisterEvents<TViewModel>(
        TViewModel viewModel,
        string contract,
        Action<bool?>? closedCallback,
        Window dialogView,
        bool isDialog) where TViewModel : IDialogViewModel
    {
        // RequestCloseEvent
        IDialogViewModel.RequestCloseEventHandler requestCloseEventHandler = (_, e) =>
        {
            try
            {
                this._logger.Debug($"Close dialog of contract {contract} with result {e.DialogResult}.");

                // DialogResult may be set only on a window opened with ShowDialog, so it is
                // applied only for modal windows.
                if (isDialog)
                    dialogView.DialogResult = e.DialogResult;
                dialogView.Close();
            }
            catch (InvalidOperationException)
            {
                this._logger.Debug($"Closing the dialog with contract {contract} failed.");
                // when call this method in OnClose
            }
        };
        viewModel.RequestClose += requestCloseEventHandler;

        // DialogClosingEvent
        CancelEventHandler closingEventHandler = null!;
        closingEventHandler = (_, _) =>
        {
            // SET FOCUS ON OWNER
            dialogView.Owner?.SetFocus(forceActivate: true);

            // Unregister
            dialogView.Closing -= closingEventHandler;
        };
        dialogView.Closing += closingEventHandler;

        // DialogClosedEvent
        EventHandler closeEventHandler = null!;
        closeEventHandler = (_, _) =>
        {
            // Runs before Dispose, so the callback can still read the view model.
            closedCallback?.Invoke(dialogView.DialogResult);

            // DISPOSE VM
            viewModel.Dispose();

            // REMOVE FROM CACHE
            this.RemoveCachedView(contract);

            // Unregister
            dialogView.Closed -= closeEventHandler;

            viewModel.RequestClose -= requestCloseEventHandler;
        };
        dialogView.Closed += closeEventHandler;
    }

    /// <summary>
    /// Maps each of the four DialogType values to its own frame window type.
    /// </summary>
    private Window CreateDialogView(DialogType dialogType)
    {
        Window? dialogView = null!;
        switch (dialogType)
        {
            case DialogType.Default:
                dialogView = new DialogView();
                break;

            case DialogType.Overlapped:
                dialogView = new DialogOverlappedView();
                break;

            case DialogType.Close:
                dialogView = new DialogCloseView();
                break;

            case DialogType.OverlappedClose:
                dialogView = new DialogOverlappedCloseView();
                break;
        }

        return dialogView;
    }

    /// <summary>
    /// Returns at once for null properties. Each property left null keeps the window's own default.
    /// AutoHeight true sizes the height to the content, while false switches to manual sizing.
    /// </summary>
    private void SetDialogProperties(DialogProperties? nullableDialogProperties, Window dialogView)
    {
        if (nullableDialogProperties == null)
            return;

        DialogProperties dialogProperties = nullableDialogProperties.Value;

        // TITLE
        if (!string.IsNullOrEmpty(dialogProperties.Title))
            dialogView.Title = dialogProperties.Title;

        // WIDTH
        if (dialogProperties.Width != null)
            dialogView.Width = dialogProperties.Width.Value;

        // MIN WIDTH
        if (dialogProperties.MinWidth != null)
            dialogView.MinWidth = dialogProperties.MinWidth.Value;

        // HEIGHT
        if (dialogProperties.Height != null)
            dialogView.Height = dialogProperties.Height.Value;

        // MIN HEIGHT
        if (dialogProperties.MinHeight != null)
            dialogView.MinHeight = dialogProperties.MinHeight.Value;

        // AUTO HEIGHT
        if (dialogProperties.AutoHeight != null)
            dialogView.SizeToContent = dialogProperties.AutoHeight.Value ? SizeToContent.Height : SizeToContent.Manual;

        // TOPMOST
        if (dialogProperties.Topmost != null)
            dialogView.Topmost = dialogProperties.Topmost.Value;

        // CAN RESIZE
        if (dialogProperties.CanResize != null)
            dialogView.ResizeMode = dialogProperties.CanResize.Value ? ResizeMode.CanResize : ResizeMode.NoResize;
    }

    /// <summary>
    /// None centers the window on its owner when the owner is visible and on the screen otherwise.
    /// Center and TopLeft place the window explicitly, and any other value leaves its position as
    /// it is.
    /// </summary>
    private void SetStartupLocation(Window dialogView, Window owner, ScreenPosition startupPositionOnMainScreen)
    {
        dialogView.Owner = owner;

        switch (startupPositionOnMainScreen)
        {
            case ScreenPosition.None:

                dialogView.WindowStartupLocation = owner == null || !owner.IsVisible ?
                    WindowStartupLocation.CenterScreen : //would be better to be center of full screen... but is now center of work screen
                    WindowStartupLocation.CenterOwner;

                break;
            case ScreenPosition.Center:
                var centerPoint = this.MainWindowScreen.WpfCenter;
                // Subtracts half the window size from the center of the main window's screen.
                // Example: a center of (960, 540) and a 400 by 300 window give Left 760 and Top
                // 390.
                dialogView.Left = centerPoint.X - (dialogView.Width / 2);
                dialogView.Top  = centerPoint.Y - (dialogView.Height / 2);
                break;
            case ScreenPosition.TopLeft:
                // In Normal state the window is offset 50 units from the main window's corner.
                // When the main window is maximized or minimized, the offset is taken from the
                // corner of its screen instead.
                if (MainWindow.WindowState == WindowState.Normal)
                {
                    dialogView.Left = MainWindow.Left + 50;
                    dialogView.Top  = MainWindow.Top + 50;
                }
                else
                {
                    var screenRect = this.MainWindowScreen.Bounds;
                    dialogView.Left = screenRect.Left + 50;
                    dialogView.Top  = screenRect.Top + 50;
                }

                break;
        }
    }

    /// <summary>
    /// An explicit owner always wins. Without one, MainWindow is used only when useOwnerFallback is
    /// set, and a window that would own itself gets null instead.
    /// </summary>
    private Window DetermineOwner(Window dialogView, Window? owner, bool useOwnerFallback)
    {
        owner ??= useOwnerFallback ? MainWindow : null;

        if (owner == dialogView)
        {
            owner = null;
        }

        return owner;
    }

    /// <summary>
    /// TryAdd never replaces an existing entry. The type's contract set is created on first use and
    /// then extended in place, and adding a duplicate contract to it does nothing.
    /// </summary>
    private void CacheView<TViewModel>(string contract, Window view) where TViewModel : IDialogViewModel
    {
        this._cachedViews.TryAdd(contract, view);

        this._viewModelAssignments.AddOrUpdate(
            typeof(TViewModel),
            addValue: [contract],
            updateValueFactory: (_, contracts) =>
            {
                contracts.Add(contract);
                return contracts;
            });
    }

    /// <summary>
    /// Removes the contract from the window cache and from the set of every type, and a contract
    /// that is not cached is ignored.
    /// </summary>
    private void RemoveCachedView(string contract)
    {
        this._cachedViews.TryRemove(contract, out _);

        foreach ((Type _, HashSet<string> contracts) in this._viewModelAssignments)
        {
            if (contracts.Contains(contract))
                contracts.Remove(contract);
        }
    }

    /// <summary>
    /// Queues EnsureHandle at Background priority on the main window's dispatcher, which creates
    /// the native handle without showing the window and raises SourceInitialized. Nothing is queued
    /// when there is no main window.
    /// </summary>
    private void PreloadWindow(Window? window)
    {
        // DISPATCHER MUST BE ACTIVE!!
        MainWindow?.Dispatcher.InvokeAsync(() =>
        {
            // ENSURE HANDLE AVAILABLE
            return new WindowInteropHelper(window).EnsureHandle();
        }, DispatcherPriority.Background);
    }
}
