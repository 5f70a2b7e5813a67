/*
 * Backs an extras menu for one call participant, turning button presses into phone service calls
 * for DTMF, recording, phone switching, contact creation, email and call-response web views. The
 * constructor wires everything at once: it binds a filtered live list of web views, derives a
 * localized recording label from the participant's monitoring flag, and gates commands on call
 * state and on a permission that is read only once. Command handlers read the participant's
 * current values from CallParticipantProxy each time they run. Dispose tears down both
 * subscriptions and every command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.WebViews;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using CYTEREN.Utils;
using Splat;
using WebViewType = CYTEREN.UI.Services.WebViews.Models.WebViewType;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public class ExtrasActionMenuViewModel : Base.CallGroupActionMenuViewModel
    {
        private readonly IDisposable _webViewCallResponsesSubscribe;
        private readonly IDisposable _monitoringDescriptionSubscribe;
        private readonly ReadOnlyObservableCollection<WebView> _webViewCallResponses;
        private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly IPhoneService _phoneService;
        private readonly IWebViewService _webViewService;
        private readonly IWorkspaceService _workspaceService;

        private bool _disposed;

        [ObservableAsProperty]
        public string MonitoringDescription { get; }

        public CallParticipantProxy CallParticipantProxy { get; }
        public ReadOnlyObservableCollection<WebView> WebViewCallResponses => _webViewCallResponses;

        public ReactiveCommand<string, Unit> CommandPlayDtmf { get; }
        public ReactiveCommand<Unit, Unit> ToggleRecordingCommand { get; }
        public ReactiveCommand<Unit, Unit> Call2GoCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateContactCommand { get; }
        public ReactiveCommand<Unit, Unit> SendEmailCommand { get; }
        public ReactiveCommand<WebView, Unit> UpdateWebViewCommand { get; }

        /// <summary>
        /// Each service left null is resolved from the Splat locator. The scheduler only sets where
        /// MonitoringDescription updates are delivered, and it defaults to the UI thread.
        /// </summary>
        public ExtrasActionMenuViewModel(CallParticipantProxy callParticipantProxy, IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null, IWebViewService webViewService = null, IWorkspaceService workspaceService = null, IScheduler scheduler = null)
        {
            CallParticipantProxy = callParticipantProxy;

            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
            _webViewService = webViewService ?? Locator.Current.GetService<IWebViewService>();
            _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>();
            uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();

            // Keeps only call-response web views that are WebViewUrl instances flagged
            // ShowInCallMenu. Once a batch of changes exceeds 25, Bind resets the collection
            // instead of applying item changes one by one. If no web view service resolves, the
            // pipeline is skipped and WebViewCallResponses stays null.
            _webViewCallResponsesSubscribe = _webViewService?.Connect()
                .Filter(x => x.WebViewType == WebViewType.CallResponse && (x is WebViewUrl y && y.ShowInCallMenu))
                .Bind(out _webViewCallResponses, 25)
                .Subscribe();

            // Observables
            _monitoringDescriptionSubscribe = this.WhenAnyValue(x => x.CallParticipantProxy.IsMonitoringCall)
                .Select(isMonitoringCall => isMonitoringCall ? LocalizationResource.ExtrasActionMenuStopRecording : LocalizationResource.ExtrasActionMenuStartRecording)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.MonitoringDescription);

            // Conditions
            var hasInstantMessagingPermission = Observable.Return(uciConnectionService.IsPermissionGranted("call_recording"));
            // isCallConnected is true only while the call state is Established, so both
            // ToggleRecordingCommand and Call2GoCommand are disabled in every other state.
            var isCallConnected = this.WhenAnyValue(x => x.CallParticipantProxy.UciCallState, x => x == CYTEREN.Domain.Models.Calls.UciCallState.Established );

            // Commands
            CommandPlayDtmf = ReactiveCommand.Create<string>(PlayDtmf);
            // The call_recording permission above is sampled once through Observable.Return, which
            // yields at subscription, so CombineLatest emits at once and later re-evaluates only
            // on call-state changes. The command runs only when the call is Established and the
            // permission was granted at construction.
            ToggleRecordingCommand = ReactiveCommand.Create(ToggleRecording, isCallConnected.CombineLatest(hasInstantMessagingPermission, CanToggleRecording));
            Call2GoCommand = ReactiveCommand.Create(Call2Go, isCallConnected);
            CreateContactCommand = ReactiveCommand.CreateFromTask(OpenCreateContactDialogAsync);
            SendEmailCommand = ReactiveCommand.Create(SendEmail);
            UpdateWebViewCommand = ReactiveCommand.Create<WebView>(UpdateWebView);
        }

        /// <summary>
        /// The key string comes straight from the command parameter and is passed on unchanged for
        /// this participant's call.
        /// </summary>
        private void PlayDtmf(string dtmfKey)
        {
            _phoneService.PlayDtmf(CallParticipantProxy.CallParticipantId, dtmfKey);
        }

        /// <summary>
        /// Start and stop both go through the same Monitor call. Nothing here tracks the recording
        /// state, and the menu label changes only when the proxy's IsMonitoringCall changes.
        /// </summary>
        private void ToggleRecording()
        {
            _phoneService.Monitor(CallParticipantProxy.CallParticipantId);
        }

        private void Call2Go()
        {
            _phoneService.SwitchPhone(CallParticipantProxy.CallParticipantId);
        }

        /// <summary>
        /// Opens the address book edit card prefilled with the peer's name and number. The command
        /// stays busy, and cannot run again, until the task from Instance completes.
        /// </summary>
        private async Task OpenCreateContactDialogAsync()
        {
            await AddressBookEditCardViewModel.Instance(CallParticipantProxy.PeerName, CallParticipantProxy.PeerNumber);
        }

        /// <summary>
        /// Builds a call memo subject from one of four localized templates, chosen by direction
        /// (IsCaller picks the outbound ones) and by whether a distinct peer name exists. It then
        /// opens an email with no recipient and that text as both subject and body.
        /// </summary>
        private void SendEmail()
        {
            var peerName = CallParticipantProxy.PeerName;
            var peerNumber = CallParticipantProxy.PeerNumber;
            var isCaller = CallParticipantProxy.IsCaller;

            string subjectLongModel = string.Empty;
            // isNumberAvailable is true only when the name is non-empty and differs from the
            // number. Name "Reception" with number "200" picks a long template; a name that is
            // empty or equal to "200" picks a short one.
            var isNumberAvailable = !string.IsNullOrEmpty(peerName) && peerName != peerNumber;
            // The "f" format gives the current culture's full date pattern with a short time.
            var sendDateTimeString = DateTime.Now.ToString("f");

            if (isCaller)
                subjectLongModel = isNumberAvailable
                    ? LocalizationResource.CallMemoEmailSubjectLongOutbound
                    : LocalizationResource.CallMemoEmailSubjectOutbound;
            else
                subjectLongModel = isNumberAvailable
                    ? LocalizationResource.CallMemoEmailSubjectLongInbound
                    : LocalizationResource.CallMemoEmailSubjectInbound;

            // Long templates take {0} name, {1} number and {2} time; short ones take {0} number
            // and {1} time. The resource texts and this argument order must stay in step, so
            // "Reception", "200" feeds Format(long, "Reception", "200", time).
            var emailSubjectResolved = isNumberAvailable ? string.Format(subjectLongModel, peerName, peerNumber, sendDateTimeString) :
                string.Format(subjectLongModel, peerNumber, sendDateTimeString);

            ProcessUtils.OpenEmail(string.Empty, emailSubjectResolved, emailSubjectResolved);
        }

        /// <summary>
        /// Triggers a call response with the peer number. It prefers an open widget showing this
        /// web view and falls back to the popup through the web view service.
        /// </summary>
        private void UpdateWebView(WebView webView)
        {
            var webViewId = webView.Id;
            // A view without an Id cannot be matched to a widget, so it is ignored.
            if (string.IsNullOrEmpty(webViewId)) return;
            try
            {
                // Get widget for view model
                var widgetViewModel = _workspaceService.SearchWidgets<WebViewUrlViewModel>().SingleOrDefault(webViewUrlViewModel => webViewUrlViewModel.WebViewUrl.Id.Equals(webViewId));

                // SingleOrDefault throws when two widgets share the Id; the catch logs that and
                // nothing is triggered. A null widget with a view that is not a WebViewUrl falls
                // through, and the null-conditional call below then does nothing.
                if (widgetViewModel == null)
                {
                    if (webView is WebViewUrl webViewUrl)
                    {
                        // Update popup URL
                        _webViewService.TriggerCallResponse(webViewUrl, CallParticipantProxy.PeerNumber);
                        return;
                    }
                }

                // Update widget URL
                widgetViewModel?.TriggerCallResponse(CallParticipantProxy.PeerNumber);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private bool CanToggleRecording(bool isCallConnected, bool hasInstantMessagingPermission)
        {
            return isCallConnected && hasInstantMessagingPermission;
        }

        /// <summary>
        /// The _disposed guard makes sure subscriptions and commands are disposed only once, while
        /// base.Dispose still runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _webViewCallResponsesSubscribe?.Dispose();
                    _monitoringDescriptionSubscribe?.Dispose();

                    CommandPlayDtmf?.Dispose();
                    ToggleRecordingCommand?.Dispose();
                    Call2GoCommand?.Dispose();
                    CreateContactCommand?.Dispose();
                    SendEmailCommand?.Dispose();
                    UpdateWebViewCommand?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
