/*
 * Starts a bundled NEON launcher executable with a meeting URL and publishes its lifecycle as a
 * status stream. TryLaunchNeonAsync either brings an already tracked launcher window to the front,
 * or fetches authentication from the REST service and passes it to LaunchNeon. LaunchNeon builds
 * the URL, starts the process and hands it to a background watcher. The watcher moves the status
 * from Launching to Active once the process shows a window title, and back to Inactive when it
 * exits. The status field is the shared state that IsNeonAppRunning and LaunchNeon read to decide
 * whether a launch may proceed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using IO.Swagger.Model;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Various.Neon;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Neon
{
    public class NeonService : INeonService
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        private IRestNeonService _restNeonService;
        private readonly string _customJoinMeetingHost;

        /// <summary>
        /// With a replay size of one, a new subscriber immediately gets the latest status. The
        /// constructor sets Inactive directly rather than through OnNext, so nothing is replayed
        /// until the first change.
        /// </summary>
        private readonly ISubject<NeonLauncherStatus> _neonLauncherStatusChanged = new ReplaySubject<NeonLauncherStatus>(1);
        public IObservable<NeonLauncherStatus> NeonLauncherStatusChanged => _neonLauncherStatusChanged.AsObservable();
        private NeonLauncherStatus _neonLauncherStatus;

        public NeonService(string customJoinMeetingHost, IRestNeonService restNeonService = null)
        {
            // An injected service takes precedence; otherwise it is resolved from the Splat
            // locator.
            _restNeonService = restNeonService ?? Locator.Current.GetService<IRestNeonService>();
            _customJoinMeetingHost = customJoinMeetingHost;
            _neonLauncherStatus = NeonLauncherStatus.Inactive;
        }

        /// <summary>
        /// Every exception is logged and swallowed, so callers always see normal completion.
        /// </summary>
        public async Task TryLaunchNeonAsync(string meetingId = null, string token = null, string displayName = null, string joinPassword = null, bool skipLobby = false, bool muteMicrophone = false, bool muteCamera = false)
        {
            try
            {
                // The process lookup only happens while the tracked status is not Inactive, so a
                // launcher started outside this service goes undetected.
                if (IsNeonAppRunning(out var process))
                {
                    _logger.Info("NEON launcher is already running");
                    SetNeonAppToForeground(process);
                    return;
                }

                _logger.Info("NEON launcher is not running");

                // Because equal statuses are ignored, this emits only when the status said
                // Launching or Active but no process was found.
                SetNeonLauncherStatus(NeonLauncherStatus.Inactive);

                var auth = await GetAuthentication();

                // An explicit token overrides the fetched one, but the PBX id always comes from
                // the fetched authentication. If that is null, only the unauthenticated URL form
                // can result.
                LaunchNeon(token ?? auth?.Token, auth?.Id, meetingId, displayName, joinPassword, skipLobby, muteMicrophone, muteCamera);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public async Task<NeonAuthentication> GetAuthentication()
        {
            // The service is resolved again here in case the constructor received null from the
            // locator.
            _restNeonService ??= Locator.Current.GetService<IRestNeonService>();
            return await _restNeonService.GetNeonAuthenticationAsync();
        }

        /// <summary>The token the NEON web view signs in with: the configured one, else the PBX's.</summary>
        public string GetToken(string customNeonToken)
        {
            if (!string.IsNullOrEmpty(customNeonToken))
            {
                return customNeonToken;
            }

            // The fetch runs on the thread pool while the caller blocks for it. The result is an
            // empty string when the authentication or its token is null.
            return Task.Run(GetAuthentication).GetAwaiter().GetResult()?.Token ?? string.Empty;
        }

        private void SetNeonLauncherStatus(NeonLauncherStatus neonLauncherStatus)
        {
            // Repeated values are suppressed, so subscribers only see real transitions.
            if (_neonLauncherStatus == neonLauncherStatus)
            {
                return;
            }

            _neonLauncherStatus = neonLauncherStatus;

            _neonLauncherStatusChanged.OnNext(neonLauncherStatus);
        }

        private bool IsNeonAppRunning(out Process neonProcess)
        {
            neonProcess = null;

            if (_neonLauncherStatus == NeonLauncherStatus.Inactive)
            {
                return false;
            }

            neonProcess = ProcessUtils.GetRunningNeonProcess(GetNeonLauncherExeName().ToLower());

            return neonProcess != null;
        }

        private void SetNeonAppToForeground(Process neonProcess)
        {
            if (neonProcess == null)
            {
                return;
            }

            // In Win32, 3 is SW_SHOWMAXIMIZED, so the window is maximized before it is focused.
            NativeUtils.ShowWindowAsync(neonProcess.MainWindowHandle, 3);
            NativeUtils.SetForegroundWindow(neonProcess.MainWindowHandle);
        }

        private void LaunchNeon(string neonToken, string pbxId, string meetingId, string displayName, string joinPassword, bool skipLobby, bool muteMicrophone, bool muteCamera)
        {
            // This guards against a second launch while one is still Launching or Active.
            if (_neonLauncherStatus != NeonLauncherStatus.Inactive)
            {
                _logger.Debug("NEON launcher is already running");
                return;
            }

            try
            {
                // If the executable is missing, the method returns silently and the status stays
                // Inactive.
                if (!IsNeonLauncherInstalledWithClient())
                {
                    return;
                }

                var meetingUrl = GetMeetingUrl(neonToken, pbxId, meetingId, displayName, joinPassword, skipLobby, muteMicrophone, muteCamera);

                // An empty URL means no meeting id was given, so nothing is started.
                if (string.IsNullOrEmpty(meetingUrl))
                {
                    return;
                }

                var meetingParameter = GetMeetingParameter(meetingUrl);
                var neonLauncherPath = GetNeonLauncherPath();

                // The status is set before the start so that the watcher's Launching check can
                // promote it to Active.
                SetNeonLauncherStatus(NeonLauncherStatus.Launching);

                if (!TryStartProcess(meetingParameter, neonLauncherPath, out var process))
                {
                    return;
                }

                WaitForProcessClosed(process);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private bool IsNeonLauncherInstalledWithClient()
        {
            return File.Exists(GetNeonLauncherPath());
        }

        private string GetMeetingUrl(string neonToken, string pbxId, string meetingId, string displayName, string joinPassword, bool skipLobby, bool muteMicrophone, bool muteCamera)
        {
            // Example: token "a b", PBX id "7" and meeting "42" give
            // prefix/?token=a%20b&meetingId=42&displayName=&joinPassword=&skipLobby=False&muteMicrophone=False&muteCamera=False.
            // Booleans interpolate as "True" or "False".
            var hasAuth = !string.IsNullOrEmpty(neonToken) && !string.IsNullOrEmpty(pbxId);
            var hasMeetingId = !string.IsNullOrEmpty(meetingId);

            // A custom host is used verbatim, so a trailing slash on it produces a double slash
            // before the query.
            var prefix = string.IsNullOrEmpty(_customJoinMeetingHost) ? "https://meeting.neon-meetings.example" : _customJoinMeetingHost;
            var host = string.Empty;

            if (hasAuth && hasMeetingId)
            {
                host = $"{prefix}/?token={Escape(neonToken)}&meetingId={Escape(meetingId)}&displayName={Escape(displayName)}&joinPassword={Escape(joinPassword)}&skipLobby={skipLobby}&muteMicrophone={muteMicrophone}&muteCamera={muteCamera}";
            }
            else if (hasMeetingId)
            {
                host = $"{prefix}/?meetingId={Escape(meetingId)}&displayName={Escape(displayName)}&joinPassword={Escape(joinPassword)}&skipLobby={skipLobby}&muteMicrophone={muteMicrophone}&muteCamera={muteCamera}";
            }

            // Only the prefix and meeting id are logged, never the token.
            _logger.Info("Launch " + prefix + " meeting " + meetingId);

            return host;
        }

        private static string Escape(string value)
        {
            // A null value becomes an empty parameter instead of throwing.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static string GetMeetingParameter(string meetingUrl)
        {
            // The URL is quoted so the launcher receives it as a single command-line argument.
            return "--url=\"" + meetingUrl + "\"";
        }

        private bool TryStartProcess(string meetingParameter, string neonLauncherPath, out Process process)
        {
            // The path is quoted so directories containing spaces still resolve.
            process = ProcessUtils.TryOpenProcess("\"" + neonLauncherPath + "\"", meetingParameter);
            _logger.Info("Launch " + neonLauncherPath);

            return process != null;
        }

        private void WaitForProcessClosed(Process process)
        {
            // The watcher is fire-and-forget, so LaunchNeon returns right after the start.
            Task.Run(() =>
            {
                try
                {
                    _logger.Trace("Wait for running NEON launcher process");

                    // Polling every 100 ms until a window title appears or the process exits.
                    // Refresh is needed because Process caches properties such as MainWindowTitle.
                    while (string.IsNullOrEmpty(process.MainWindowTitle))
                    {
                        if (process.HasExited)
                        {
                            break;
                        }

                        Thread.Sleep(100);
                        process.Refresh();
                    }

                    // The status is promoted only from Launching, so a status changed meanwhile is
                    // not overwritten with Active.
                    if (_neonLauncherStatus == NeonLauncherStatus.Launching)
                    {
                        SetNeonLauncherStatus(NeonLauncherStatus.Active);
                    }

                    _logger.Trace("NEON launcher Process is running, wait for termination");
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    _logger.Info("NEON launcher process has terminated");

                    // Running in finally guarantees the return to Inactive after exit or failure,
                    // which lets the next launch pass the guard in LaunchNeon.
                    SetNeonLauncherStatus(NeonLauncherStatus.Inactive);
                }
            });
        }

        private string GetNeonLauncherPath()
        {
            // The launcher is expected at <application path>/neonapp/CYTEREN-NEON.exe.
            return Path.Combine(AssemblyUtils.ApplicationPath(), "neonapp", GetNeonLauncherExeName());
        }

        private string GetNeonLauncherExeName()
        {
            return "CYTEREN-NEON.exe";
        }
    }
}
