/*
 * Hosts the transcriptions page in a web view. Its authenticated address is set once at
 * construction, certificate errors are decided by the validation service, and a telephone link
 * from the page becomes an outgoing call.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Widgets.Base;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.WebViews;

/// <summary>
/// The transcriptions page of the server's web application; a phone number link on it places a call.
/// </summary>
public class WebViewTranscriptionsViewModel : WidgetViewModel, IContent
{
    private const string TranscriptionsResource = "transcription-client-frontend";
    private const string TelephoneUriScheme = "tel:";

    private readonly IPhoneService _phoneService;
    private readonly ICertificateValidationService _certificateValidationService;

    public static AttachableInfo AttachableInfo { get; } = new()
    {
        WorkspaceFrameContentType = WorkspaceFrameContentType.Transcriptions,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.SingleAttach,
        DefaultHeight = 8,
        DefaultWidth = 6,
        MinimalHeight = 4,
        MinimalWidth = 4
    };

    public WebViewTranscriptionsViewModel(IPhoneService? phoneService = null, ICertificateValidationService? certificateValidationService = null)
    {
        Tracking.TrackMetrics("WidgetType", "Transcriptions");
        _phoneService = phoneService.EnsureService();
        _certificateValidationService = certificateValidationService.EnsureService();

        Uri = WebViewUtils.GetAuthenticatedWebViewUri(TranscriptionsResource);
    }

    [Reactive] public Uri? Uri { get; set; }

    public bool IsAllowedCertificate(CoreWebView2ServerCertificateErrorDetectedEventArgs eventArgs)
    {
        return _certificateValidationService.WebViewCertValidate(eventArgs);
    }

    public async Task PlaceCallAsync(string telephoneUri)
    {
        // The argument has to start with "tel:", because its length is cut off as is:
        // "tel:%2B4930" becomes "+4930". A string shorter than the scheme throws here, before the
        // try block.
        var phoneNumber = Uri.UnescapeDataString(telephoneUri.Substring(TelephoneUriScheme.Length));

        // A link with nothing after the scheme places no call.
        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            return;
        }

        try
        {
            Tracking.TrackMetrics("PlaceCall", "Transcriptions");
            // The number is marked as coming from a peer, with an empty second argument. Failures
            // are logged, not passed on to the caller.
            await _phoneService.PlaceCallWithPhoneAsync(phoneNumber, string.Empty, PhoneNumberSource.Peer);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
}
