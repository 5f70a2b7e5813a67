/*
 * A COM-visible object whose public methods each take a JSON string. Each method deserializes the
 * string into a private struct and passes the fields to the meeting launcher, the toast service or
 * the status service. ReloadNeonAuthentication takes no JSON: it looks up a token and asks the
 * workspace service to point the meeting view at a rebuilt URI. The JSON methods catch and log
 * their exceptions instead of throwing them to the caller.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using NLog;
using CYTEREN.Domain.Models.Various.Neon;
using CYTEREN.Domain.Services.Neon;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.Various
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class WebViewApi
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly INeonService _neonService;
        private readonly IToastService _toastService;
        private readonly IWorkspaceService _workspaceService;
        private readonly IStatusService _statusService;

        /// <summary>
        /// Each service not passed in is resolved from the Splat locator. The constructor also
        /// clears the meeting-running status whenever the launcher reports StoppedOk, so status can
        /// be cleared both by the launcher and by SetNeonMeetingStatus.
        /// </summary>
        public WebViewApi(INeonService? neonService = null, IToastService? toastService = null, IWorkspaceService? workspaceService = null, IStatusService? statusService = null)
        {
            _neonService = neonService ?? Locator.Current.GetService<INeonService>();
            _toastService = toastService ?? Locator.Current.GetService<IToastService>();
            _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>();
            _statusService = statusService ?? Locator.Current.GetService<IStatusService>();
            _neonService.NeonLauncherStatusChanged
                .Where(neonStatus => neonStatus == NeonLauncherStatus.StoppedOk)
                .Subscribe(_ => _statusService.IsNeonMeetingRunning = false);
        }

        public void LaunchNeon(string jsonString)
        {
            // This payload carries token and joinPassword fields, and the JSON goes through
            // FilterTokenAndPassword before it is logged.
            _logger.Debug($"Try launch neon with {jsonString.FilterTokenAndPassword()}");
            try
            {
                // Missing token, displayName and joinPassword keys become empty strings, missing
                // boolean keys become false, and a missing meetingId stays null.
                NeonMeeting neonMeeting = JsonConvert.DeserializeObject<NeonMeeting>(jsonString);
                _neonService.TryLaunchNeonAsync(
                        neonMeeting.MeetingId,
                        neonMeeting.Token,
                        neonMeeting.DisplayName,
                        neonMeeting.JoinPassword,
                        neonMeeting.SkipLobby,
                        neonMeeting.MuteMicrophone,
                        neonMeeting.MuteCamera)
                    .Await();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void ShowNeonCallToast(string jsonString)
        {
            _logger.Debug($"Try trigger neon call notification with {jsonString}");
            try
            {
                // Missing uuid or name keys reach the toast service as null.
                NeonCall neonCall = JsonConvert.DeserializeObject<NeonCall>(jsonString);
                _toastService.ShowNeonCallToast(neonCall.Uuid, neonCall.Name);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void SetNeonMeetingStatus(string jsonString)
        {
            try
            {
                var neonMeetingStatus = JsonConvert.DeserializeObject<NeonMeetingStatus>(jsonString);

                if (_statusService == null) return;
                
                // A payload without neonMeetingRunning deserializes as false and clears the
                // running status.
                _statusService.IsNeonMeetingRunning = neonMeetingStatus.NeonMeetingRunning;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the JSON methods, this one has no try/catch, so exceptions from the token lookup
        /// or the content action reach the caller.
        /// </summary>
        public void ReloadNeonAuthentication()
        {
            _logger.Debug(string.Empty);

            string token = GetNeonToken();
            if (string.IsNullOrEmpty(token))
            {
                _logger.Debug("No NEON token, ignore");
                return;
            }

            //OTMAP-8892: Neon needs to be reloaded after authentication
            var uri = WebViewNeonViewModel.CreateUri("?" + WebViewNeonViewModel.GetParameter(token));
            // The rebuilt URI carries the token as a query parameter, and the workspace service
            // delivers it to the meeting view as a content action.
            _workspaceService.RaiseContentAction(new SetNeonUriContentAction(uri));
        }

        /// <summary>
        /// The custom token from the settings may be null, and the service decides which token to
        /// return from it.
        /// </summary>
        private string GetNeonToken()
        {
            ISettings settings = SettingsManager.Settings;
            string? customNeonToken = settings.CustomNeonToken;
            string token = _neonService.GetToken(customNeonToken);
            return token;
        }

        /// <summary>
        /// Property names map to camelCase JSON keys. The three strings marked DefaultValue("")
        /// with Populate get an empty string when their key is absent; MeetingId has no such
        /// default.
        /// </summary>
        readonly struct NeonMeeting
        {
            [JsonProperty("meetingId")]
            public string MeetingId { get; init; }
            
            [DefaultValue("")]
            [JsonProperty("token", DefaultValueHandling = DefaultValueHandling.Populate)]
            public string Token { get; init; }
            
            [DefaultValue("")]
            [JsonProperty("displayName", DefaultValueHandling = DefaultValueHandling.Populate)]
            public string DisplayName { get; init; }

            [DefaultValue("")]
            [JsonProperty("joinPassword", DefaultValueHandling = DefaultValueHandling.Populate)]
            public string JoinPassword { get; init; }
            
            [JsonProperty("skipLobby")]
            public bool SkipLobby { get; init; }
            [JsonProperty("muteMicrophone")]
            public bool MuteMicrophone { get; init; }
            [JsonProperty("muteCamera")]
            public bool MuteCamera { get; init; }
        }
        
        /// <summary>
        /// Holds the caller id and display name passed to the call toast.
        /// </summary>
        private readonly struct NeonCall
        {
            [JsonProperty("uuid")]
            public string Uuid { get; init; }
            [JsonProperty("name")]
            public string Name { get; init; }
        }

        /// <summary>
        /// Carries only the running flag, which SetNeonMeetingStatus copies into the status
        /// service.
        /// </summary>
        private readonly struct NeonMeetingStatus
        {
            [JsonProperty("neonMeetingRunning")]
            public bool NeonMeetingRunning { get; init; }
        }
    }
}
