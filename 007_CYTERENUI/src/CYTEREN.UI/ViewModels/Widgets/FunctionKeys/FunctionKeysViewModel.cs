/*
 * Hosts the function keys widget. It reads the live function key set from the function key service
 * and drops key types the widget does not show. It wraps each remaining key in its own proxy and
 * view model, and binds the result on the UI scheduler to FunctionKeys. DynamicData disposes each
 * wrapper view model when its key leaves the set, and all of them when the subscription ends. A
 * command opens the settings dialog on the function key editor page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.FunctionKeys.Controls;
using CYTEREN.Localization;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.ViewModels.Widgets.FunctionKeys;

public class FunctionKeysViewModel : WidgetViewModel, IContent
{
    #region Constructors

    /// <summary>
    /// Describes how the widget appears in a workspace frame: its title, icon, group, and the
    /// default and minimal grid size. AttachableType is Unclosable.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonFunctionKeys,
        IconUri = ImageManager.GetIconUri("function_keys.svg"),
        WorkspaceFrameContentType = WorkspaceFrameContentType.FunctionKeys,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = UI.Controls.AttachableType.Unclosable,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType = null,
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 3,
        MinimalWidth = 2
    };

    private readonly IDialogService _dialogService;

    public FunctionKeysViewModel(IUciFunctionKeyService uciFunctionKeyService = null,
        IDialogService dialogService = null, IScheduler scheduler = null)
    {
        uciFunctionKeyService ??= Locator.Current.GetService<IUciFunctionKeyService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        // The chain runs in this order: filter, then create the view models, then switch to the
        // scheduler before Bind, so the bound collection only changes on that thread. If no
        // service is passed or resolved, the whole chain is skipped, and both the subscription and
        // FunctionKeys stay null.
        _functionKeysSubscribe = uciFunctionKeyService?.Connect()
            .Filter(FilterFunctionKeys)
            .Transform(CreateFunctionKey)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _functionKeys)
            .DisposeMany()
            .Subscribe();

        CommandOpenFunctionKeyEditorSettingsDialog = ReactiveCommand.CreateFromTask(OpenFunctionKeyEditorSettingsDialogAsync);
    }

    #endregion

    #region Public Properties

    public ReadOnlyObservableCollection<FunctionKeyViewModel> FunctionKeys => _functionKeys;

    public ReactiveCommand<Unit, Unit> CommandOpenFunctionKeyEditorSettingsDialog { get; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Keys of the listed types never get a view model. Every other type, including any new one,
    /// passes. The array is rebuilt on each call.
    /// </summary>
    private bool FilterFunctionKeys(UciFunctionKey uciFunctionKey)
    {
        var unimplementedKeyTypes = new[]
        {
            UciFunctionKeyType.Favorite,
            UciFunctionKeyType.Field,
            UciFunctionKeyType.Logoff,
            UciFunctionKeyType.Entity,
            UciFunctionKeyType.Chat,
            UciFunctionKeyType.Forward,
            UciFunctionKeyType.Xfer,
            UciFunctionKeyType.Spy,
            UciFunctionKeyType.Moh,
            UciFunctionKeyType.Dtmf
        };
        return !unimplementedKeyTypes.Contains(uciFunctionKey.KeyType);
    }

    private FunctionKeyViewModel CreateFunctionKey(UciFunctionKey uciFunctionKey)
    {
        // Each key gets its own new proxy, which the FunctionKeyViewModel then owns and disposes.
        return new FunctionKeyViewModel(new UciFunctionKeyProxy(uciFunctionKey));
    }

    /// <summary>
    /// Show is called synchronously and a completed task is returned, so the command finishes once
    /// the dialog has been requested.
    /// </summary>
    private Task OpenFunctionKeyEditorSettingsDialogAsync()
    {
        _dialogService.Show(new SettingsViewModel(SettingsCategory.FunctionKeyEditor), nameof(SettingsViewModel));
        return Task.CompletedTask;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Disposing the subscription also triggers DisposeMany, which disposes every
    /// FunctionKeyViewModel still in the collection.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _functionKeysSubscribe?.Dispose();
                CommandOpenFunctionKeyEditorSettingsDialog?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Private Fields

    private readonly IDisposable _functionKeysSubscribe;
    private readonly ReadOnlyObservableCollection<FunctionKeyViewModel> _functionKeys;

    private bool _disposed;

    #endregion
}
