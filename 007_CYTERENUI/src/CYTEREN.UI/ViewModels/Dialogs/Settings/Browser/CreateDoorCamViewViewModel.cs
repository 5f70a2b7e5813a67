/*
 * Backs a dialog that creates a new door-camera web view or edits an existing one. The constructor
 * copies the title, URL and display type from the passed web view, if there is one, into reactive
 * properties and registers a validation rule on the call-id filter. On submit, SubmitEx either
 * builds a fresh WebViewDoorCamera with a generated id or writes the edited values back into the
 * passed object, then exposes the result through WebView before the base submit runs. Dispose
 * releases the validation rule and the command.
 */
using System;
using System.Reactive;
using System.Text.RegularExpressions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

public class CreateDoorCamViewViewModel : ValidateDialogViewModel
{
    #region member

    public override DialogType DialogType => DialogType.Close;

    public override DialogProperties? DialogProperties => new()
                                                          {
                                                              Title = LocalizationResource.CommonBrowser,
                                                              Width = 680.0,
                                                              Height = 467.0
                                                          };

    [Reactive] public string Title { get; set; }

    [Reactive] public string Url { get; set; }

    [Reactive] public string CallResponseUrl { get; set; }

    [Reactive] public string CallIdFilter { get; set; }

    [Reactive] public bool ShowInCallMenu { get; set; }

    [Reactive] public bool ExecuteSilentAsCommandLine { get; set; }

    [Reactive] public bool IsCallResponse { get; set; }
    [Reactive] public WebViewCallState SelectedCallState { get; set; }

    [Reactive] public WebViewCallDirection SelectedCallDirection { get; set; }

    [Reactive] public WebViewDisplayType SelectedDisplayType { get; set; }
    /// <summary>
    /// Null until SubmitEx runs; after that it holds the created or updated web view.
    /// </summary>
    public WebView? WebView { get; private set; }

    public ReactiveCommand<string, Unit> CallResponseUrlVariableCommand { get; }

    /// <summary>
    /// The object being edited; null means create mode, and this null check selects the branch in
    /// SubmitEx.
    /// </summary>
    private readonly WebView? _webView;
    private readonly IDisposable _callIdValidation;
    private bool _disposed;

    #endregion member

    #region lifecycle

    public CreateDoorCamViewViewModel(WebView? webView)
        : base()
    {
        _webView = webView;

        // With no web view, Title and Url start as null despite their non-nullable types, and the
        // display type falls back to the enum default.
        Title = webView?.Title!;
        Url = webView?.Url!;
        SelectedDisplayType = webView?.DisplayType ?? default;
        // The filter passes when it is empty or when every character is a digit, '*' or '?'; for
        // example "12*4?" passes, while "12a" fails because the pattern finds 'a'. The returned
        // disposable is kept so that Dispose can remove the rule.
        _callIdValidation = this.ValidationRule(vm => vm.CallIdFilter,
                                                callIdFilter => string.IsNullOrEmpty(callIdFilter) || !Regex.IsMatch(callIdFilter, @"[^0-9*?]"),
                                                LocalizationResource.CreateWebViewValidationCallerIdFilter);

        // Appends the command parameter to the current CallResponseUrl; appending to a null string
        // gives just the parameter.
        CallResponseUrlVariableCommand = ReactiveCommand.Create<string>(variable =>
                                                                        {
                                                                            CallResponseUrl += variable;
                                                                        });
    }

    /// <summary>
    /// Chains to the main constructor with null, so a dialog built this way opens in create mode.
    /// </summary>
    public CreateDoorCamViewViewModel()
        : this(null)
    {
    }

    /// <summary>
    /// Creates a new instance of <see cref="CreateDoorCamViewViewModel"/>.
    /// </summary>
    public CreateDoorCamViewViewModel(WebViewDoorCamera webViewDoorCamera)
        : this((WebView)webViewDoorCamera)
    {
    }

    #endregion lifecycle

    #region protected

    /// <summary>
    /// The web view is created or updated before base.SubmitEx is called, so WebView is set
    /// whatever the base returns.
    /// </summary>
    protected override bool SubmitEx()
    {
        WebView = _webView == null ? CreateWebView() : UpdateWebView();

        return base.SubmitEx();
    }

    #endregion protected

    #region private

    private WebView CreateWebView()
    {
        return CreateWebViewDoorCamera();
    }

    private WebView CreateWebViewDoorCamera()
    {
        // Each new camera gets a fresh id from a base64-encoded GUID, and its WebViewType is fixed
        // to DoorCamera.
        return new WebViewDoorCamera
               {
                   Id = CYTEREN.Utils.CommonUtils.GetBase64EncodedGuid(),
                   Title = Title,
                   Url = Url,
                   DisplayType = SelectedDisplayType,
                   WebViewType = WebViewType.DoorCamera
               };
    }

    private WebView UpdateWebView()
    {
        // Edits the passed object in place and returns that same instance, so any other holder of
        // the reference sees the new values.
        UpdateWebViewDoorCamera((_webView as WebViewDoorCamera)!);

        return _webView!;
    }

    private void UpdateWebViewDoorCamera(WebViewDoorCamera webViewDoorCamera)
    {
        webViewDoorCamera.Title = Title;
        webViewDoorCamera.Url = Url;
        webViewDoorCamera.DisplayType = SelectedDisplayType;
        webViewDoorCamera.WebViewType = WebViewType.DoorCamera;
    }



    /// <summary>
    /// The _disposed flag limits the managed cleanup to the first call; base.Dispose still runs on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _callIdValidation?.Dispose();
                CallResponseUrlVariableCommand?.Dispose();
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
    #endregion private
}
