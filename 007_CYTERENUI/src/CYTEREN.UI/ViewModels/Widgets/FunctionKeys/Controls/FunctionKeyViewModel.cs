/*
 * Presents one telephony function key as a button. Two subscriptions drive the display. State
 * changes on the wrapped key proxy are mapped by SetStateProperties to active, flashy, highlight
 * brush and accessibility icon. The key type together with IsFlashy picks the main icon, so a
 * state change that toggles IsFlashy also swaps the icon. Pressing the button sends the key id to
 * the function key service. The view model disposes the proxy it is given.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Resources;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Widgets.FunctionKeys.Controls;

public class FunctionKeyViewModel : Models.DisposableReactiveObject
{
    #region Constructors

    public FunctionKeyViewModel(UciFunctionKeyProxy uciFunctionKeyProxy,
        IUciFunctionKeyService uciFunctionKeyService = null, IScheduler scheduler = null)
    {
        _uciFunctionKeyService = uciFunctionKeyService ?? Locator.Current.GetService<IUciFunctionKeyService>();

        _uciFunctionKeyProxy = uciFunctionKeyProxy;
        // WhenAnyValue emits the current State when subscribed and then each change.
        // SetStateProperties runs on the given scheduler, or else on the UI thread, because it
        // sets bound properties.
        _setStatePropertiesSubscribe = this.WhenAnyValue(x => x._uciFunctionKeyProxy.State)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(SetStateProperties);
        // Recomputes the icon whenever KeyType or IsFlashy changes. For example, a Busy key that
        // starts ringing becomes flashy and switches from call_back_if_busy.svg to
        // call_back_if_busy_black.svg.
        _functionImageSubscribe = this.WhenAnyValue(x => x._uciFunctionKeyProxy.KeyType, x => x.IsFlashy,
                GetFunctionImagePath)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.FunctionImage);
        ExecuteFunctionCommand = ReactiveCommand.Create(ExecuteFunction);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Read straight from the proxy on each get and not raised as a change.
    /// </summary>
    public string Title => _uciFunctionKeyProxy.Name;

    [Reactive] public bool IsActive { get; set; }

    [Reactive] public bool IsFlashy { get; set; }

    [Reactive] public ResourceKey ActiveBrushResourceKey { get; set; }

    [Reactive] public ImageSource AccessibilityImage { get; set; }

    [ObservableAsProperty] public ImageSource FunctionImage { get; }

    public ReactiveCommand<Unit, Unit> ExecuteFunctionCommand { get; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Group, Number, Device and Dnd keys have one icon each. Busy, Park and the forward/pickup
    /// family have a second icon for the flashy state. Any other key type gets no image.
    /// </summary>
    private ImageSource GetFunctionImagePath(UciFunctionKeyType keyType, bool isFlashy)
    {
        return keyType switch
        {
            UciFunctionKeyType.Group => ImageManager.GetImageSource("group.svg"),
            UciFunctionKeyType.Number => ImageManager.GetImageSource("show_number.svg"),
            UciFunctionKeyType.Device => ImageManager.GetImageSource("module.svg"),
            UciFunctionKeyType.Dnd => ImageManager.GetImageSource("dnd.svg"),
            UciFunctionKeyType.Busy => !isFlashy
                ? ImageManager.GetImageSource("call_back_if_busy.svg")
                : ImageManager.GetImageSource("call_back_if_busy_black.svg"),
            UciFunctionKeyType.Park => !isFlashy
                ? ImageManager.GetImageSource("park.svg")
                : ImageManager.GetImageSource("park_flashy.svg"),
            UciFunctionKeyType.ForwardBusy or UciFunctionKeyType.ForwardIntern or UciFunctionKeyType.ForwardExtern
                or UciFunctionKeyType.ForwardImmediate or UciFunctionKeyType.Pickup => !isFlashy
                ? ImageManager.GetImageSource("redirect.svg")
                : ImageManager.GetImageSource("redirect_black.svg"),
            _ => null
        };
    }

    /// <summary>
    /// Starts from an idle look: inactive, not flashy, Base400 brush and an empty accessibility
    /// image. Only the type and state pairs listed below change it, and the four properties are set
    /// together at the end. For example, a Device key in Ringing becomes active and flashy with
    /// Signal500 and accessibility_flashy.svg. A Park key in ConnectedOnCurrentDevice, or any key
    /// in any other state, keeps the idle look.
    /// </summary>
    private void SetStateProperties(UciFunctionKeyState keyState)
    {
        var keyType = _uciFunctionKeyProxy.KeyType;
        var isActive = false;
        var isFlashy = false;
        var activeBrushResourceKey = ResourceKeys.Base400;
        var accessibilityImage = ImageManager.GetEmptyImageSource();

        // Only Ringing and ConnectedOnCurrentDevice are handled. Number and Dnd keys react only to
        // ConnectedOnCurrentDevice, and Park keys only to Ringing.
        switch (keyType)
        {
            case UciFunctionKeyType.Group when keyState == UciFunctionKeyState.Ringing:
                isActive = true;
                isFlashy = true;
                activeBrushResourceKey = ResourceKeys.Signal500;
                accessibilityImage = ImageManager.GetImageSource("accessibility_flashy.svg");
                break;
            case UciFunctionKeyType.Group when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Confirmation500;
                break;
            case UciFunctionKeyType.Number when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Confirmation500;
                break;
            case UciFunctionKeyType.Device when keyState == UciFunctionKeyState.Ringing:
                isActive = true;
                isFlashy = true;
                activeBrushResourceKey = ResourceKeys.Signal500;
                accessibilityImage = ImageManager.GetImageSource("accessibility_flashy.svg");
                break;
            case UciFunctionKeyType.Device when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Warning300;
                accessibilityImage = ImageManager.GetImageSource("accessibility_active.svg");
                break;
            case UciFunctionKeyType.Dnd
                when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Warning300;
                accessibilityImage = ImageManager.GetImageSource("accessibility_active.svg");
                break;
            case UciFunctionKeyType.Busy when keyState == UciFunctionKeyState.Ringing:
                isActive = true;
                isFlashy = true;
                activeBrushResourceKey = ResourceKeys.Signal500;
                accessibilityImage = ImageManager.GetImageSource("accessibility_flashy_event.svg");
                break;
            case UciFunctionKeyType.Busy when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Queue500;
                accessibilityImage = ImageManager.GetImageSource("dotted_vertical.svg");
                break;
            case UciFunctionKeyType.Park
                when keyState == UciFunctionKeyState.Ringing:
                isActive = true;
                isFlashy = true;
                activeBrushResourceKey = ResourceKeys.Signal500;
                accessibilityImage = ImageManager.GetImageSource("accessibility_flashy_event.svg");
                break;
            // The same result applies to all four forward types and Pickup, as in the icon
            // mapping.
            case UciFunctionKeyType.ForwardBusy or UciFunctionKeyType.ForwardIntern or UciFunctionKeyType.ForwardExtern
                or UciFunctionKeyType.ForwardImmediate or UciFunctionKeyType.Pickup
                when keyState == UciFunctionKeyState.ConnectedOnCurrentDevice:
                isActive = true;
                activeBrushResourceKey = ResourceKeys.Warning300;
                accessibilityImage = ImageManager.GetImageSource("accessibility_active.svg");
                break;
            case UciFunctionKeyType.ForwardBusy or UciFunctionKeyType.ForwardIntern or UciFunctionKeyType.ForwardExtern
                or UciFunctionKeyType.ForwardImmediate or UciFunctionKeyType.Pickup
                when keyState == UciFunctionKeyState.Ringing:
                isActive = true;
                isFlashy = true;
                activeBrushResourceKey = ResourceKeys.Signal500;
                accessibilityImage = ImageManager.GetImageSource("accessibility_flashy.svg");
                break;
        }

        IsActive = isActive;
        IsFlashy = isFlashy;
        ActiveBrushResourceKey = activeBrushResourceKey;
        AccessibilityImage = accessibilityImage;
    }

    /// <summary>
    /// Sends the key id with an empty string as the second argument. The returned task is not
    /// awaited.
    /// </summary>
    private void ExecuteFunction()
    {
        _uciFunctionKeyService.PressKeyAsync(_uciFunctionKeyProxy.Id, string.Empty);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// The subscriptions are disposed before the proxy, so no callback reads the proxy after it is
    /// disposed. The field is then set to null.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _setStatePropertiesSubscribe?.Dispose();
                _functionImageSubscribe?.Dispose();
                ExecuteFunctionCommand?.Dispose();

                _uciFunctionKeyProxy?.Dispose();
                _uciFunctionKeyProxy = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Private Fields

    private readonly IUciFunctionKeyService _uciFunctionKeyService;
    private bool _disposed;
    private readonly IDisposable _setStatePropertiesSubscribe;
    private readonly IDisposable _functionImageSubscribe;
    private UciFunctionKeyProxy _uciFunctionKeyProxy;

    #endregion
}
