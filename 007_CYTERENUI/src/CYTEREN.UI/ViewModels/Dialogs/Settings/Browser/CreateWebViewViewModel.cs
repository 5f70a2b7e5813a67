/*
 * Backs the dialog that creates a new browser web view or edits an existing one. The constructors
 * copy an existing entry's values into bindable properties, and the CallIdFilter rule gates
 * submission. SubmitEx either builds a fresh WebViewUrl or writes the properties back into the
 * object that was passed in, and exposes the result through WebView. IsCallResponse decides
 * whether the entry is stored as a CallResponse or as a plain Url.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Text.RegularExpressions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

public class CreateWebViewViewModel : ValidateDialogViewModel
{
    #region Private Fields

    private bool _disposed;

    /// <summary>
    /// Subscription returned by the CallIdFilter validation rule, held so Dispose can remove it.
    /// </summary>
    private readonly IDisposable _callIdValidation;

    /// <summary>
    /// Entry being edited, or null when the dialog creates a new one; SubmitEx branches on this.
    /// </summary>
    private readonly WebView? _webView;

    #endregion

    #region Properties

    public override DialogType DialogType => DialogType.Close;

    public override DialogProperties? DialogProperties => new()
    {
        Title = LocalizationResource.CommonBrowser,
        Width = 680,
        Height = 467,
    };

    [Reactive]
    public string? Title { get; set; }

    [Reactive]
    public string? Url { get; set; }

    [Reactive]
    public string? CallResponseUrl { get; set; }

    [Reactive]
    public string? CallIdFilter { get; set; }

    [Reactive]
    public bool ShowInCallMenu { get; set; }

    [Reactive]
    public bool ExecuteSilentAsCommandLine { get; set; }

    [Reactive]
    public bool IsCallResponse { get; set; }

    #region Combo Boxes

    [Reactive]
    public WebViewCallState SelectedCallState { get; set; }

    [Reactive]
    public WebViewCallDirection SelectedCallDirection { get; set; }

    [Reactive]
    public WebViewDisplayType SelectedDisplayType { get; set; }

    #endregion

    #region Results

    /// <summary>
    /// Set by SubmitEx; when editing, it is the same object that was passed in, changed in place.
    /// </summary>
    public WebView? WebView { get; private set; }

    #endregion

    #endregion

    #region Commands

    public ReactiveCommand<string, Unit> CallResponseUrlVariableCommand { get; }

    #endregion

    #region Constructors

    public CreateWebViewViewModel(WebView? webView)
        : base(null)
    {
        _webView = webView;

        Title = webView?.Title;
        Url = webView?.Url;

        // A new entry starts with the enum's default display type.
        SelectedDisplayType = webView != null ? webView.DisplayType : default;

        // Accepts an empty filter or one made only of digits, '*' and '?': "49*" passes, while
        // "49-1" fails because '-' matches the excluded class.
        _callIdValidation = this.ValidationRule(viewModel => viewModel.CallIdFilter,
            callIdFilter => string.IsNullOrEmpty(callIdFilter) || !Regex.IsMatch(callIdFilter, "[^0-9*?]"),
            LocalizationResource.CreateWebViewValidationCallerIdFilter);

        // Appends the chosen variable text to the end of CallResponseUrl; a null URL becomes just
        // the variable.
        CallResponseUrlVariableCommand = ReactiveCommand.Create<string>(variable => CallResponseUrl += variable);
    }

    /// <summary>
    /// The cast picks the general constructor, because a bare null would bind to the more specific
    /// WebViewUrl overload.
    /// </summary>
    public CreateWebViewViewModel()
        : this((WebView?)null)
    {
    }

    public CreateWebViewViewModel(WebViewUrl webViewUrl)
        : this((WebView)webViewUrl)
    {
        CallResponseUrl = webViewUrl.CallResponseUrl;
        CallIdFilter = webViewUrl.CallIdFilter;
        ShowInCallMenu = webViewUrl.ShowInCallMenu;
        ExecuteSilentAsCommandLine = webViewUrl.ExecuteHidden;
        // Call-response mode is inferred from whether CallResponseUrl is non-empty.
        IsCallResponse = !string.IsNullOrEmpty(CallResponseUrl);
        SelectedCallState = webViewUrl.CallState;
        SelectedCallDirection = webViewUrl.CallDirection;
    }

    #endregion

    #region Methods

    protected override bool SubmitEx()
    {
        WebView = _webView == null ? CreateWebView() : UpdateWebView();

        return base.SubmitEx();
    }

    #region Create

    private WebView? CreateWebView()
    {
        return CreateWebViewUrl();
    }

    private WebViewUrl? CreateWebViewUrl()
    {
        return new WebViewUrl
        {
            Id = CommonUtils.GetBase64EncodedGuid(),
            Title = Title,
            Url = Url,
            CallResponseUrl = CallResponseUrl,
            CallIdFilter = CallIdFilter,
            ShowInCallMenu = ShowInCallMenu,
            ExecuteHidden = ExecuteSilentAsCommandLine,
            CallState = SelectedCallState,
            CallDirection = SelectedCallDirection,
            DisplayType = SelectedDisplayType,
            WebViewType = IsCallResponse ? WebViewType.CallResponse : WebViewType.Url,
        };
    }

    #endregion

    #region Update

    private WebView? UpdateWebView()
    {
        UpdateWebViewUrl(_webView as WebViewUrl);

        return _webView;
    }

    private void UpdateWebViewUrl(WebViewUrl? webViewUrl)
    {
        // For a plain URL entry the call-related fields are reset before copying, so stale call
        // settings are not written into it; the display type is also forced to Widget.
        if (!IsCallResponse)
        {
            CallResponseUrl = string.Empty;
            CallIdFilter = string.Empty;
            ShowInCallMenu = false;
            ExecuteSilentAsCommandLine = false;
            SelectedCallState = WebViewCallState.None;
            SelectedCallDirection = WebViewCallDirection.Incoming;
            SelectedDisplayType = WebViewDisplayType.Widget;
        }

        webViewUrl.Title = Title;
        webViewUrl.Url = Url;
        webViewUrl.CallResponseUrl = CallResponseUrl;
        webViewUrl.CallIdFilter = CallIdFilter;
        webViewUrl.ShowInCallMenu = ShowInCallMenu;
        webViewUrl.ExecuteHidden = ExecuteSilentAsCommandLine;
        webViewUrl.CallState = SelectedCallState;
        webViewUrl.CallDirection = SelectedCallDirection;
        webViewUrl.DisplayType = SelectedDisplayType;
        webViewUrl.WebViewType = IsCallResponse ? WebViewType.CallResponse : WebViewType.Url;
    }

    #endregion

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

        // The base disposal runs on every call, including repeated ones, while the local resources
        // are released only once.
        base.Dispose(disposing);
    }

    #endregion
}
