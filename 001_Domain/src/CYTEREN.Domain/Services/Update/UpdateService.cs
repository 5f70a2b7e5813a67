using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Various.Update;
using CYTEREN.Domain.Services.Uci.Interfaces;
using Splat;
using UpdateHandler = CYTEREN.Domain.Models.Various.Update.UpdateHandler;
using ILogger = NetSparkleUpdater.Interfaces.ILogger;

namespace CYTEREN.Domain.Services.Update
{
    /// <summary>Class UpdateService.</summary>
    /// <seealso cref="T:CYTEREN.Domain.Services.Various.Interfaces.IUpdateService" />
    /// <seealso cref="T:NetSparkleUpdater.Interfaces.ILogger" />
    public class UpdateService : IUpdateService, ILogger
    {
        private readonly Logger _logger;
        private readonly ISubject<AppCastItem> _newestUpdateChanged;
        private readonly ISubject<UpdateState> _updateStateChanged;
        private SparkleUpdater? _sparkleUpdater;
        private AppCastItem? _newestUpdate;
        private UpdateState _updateState;
        private string? _downloadPath;
        private bool _isAutoUpdateCheckEnabled;
        private string? _autoUpdateCheckSkipVersion;
        private bool _isAutoUpdateCheckSkipVersionObsolete;
        private readonly string? _appReleaseChannel;
        private IUciConnectionService? _uciConnectionService;
        private bool _isUpdateInitialized;

        /// <summary>Gets or sets the newest update.</summary>
        /// <value>The newest update.</value>
        private AppCastItem? NewestUpdate
        {
            get => _newestUpdate;
            set
            {
                if (_newestUpdate == value)
                {
                    return;
                }

                _newestUpdate = value;
                _newestUpdateChanged.OnNext(value);
            }
        }

        /// <summary>Gets or sets the state of the update.</summary>
        /// <value>The state of the update.</value>
        private UpdateState UpdateState
        {
            get => _updateState;
            set
            {
                if (_updateState == value)
                {
                    return;
                }

                _updateState = value;
                _updateStateChanged.OnNext(value);
            }
        }

        /// <summary>Initializes a new instance of the <see cref="UpdateService" /> class.</summary>
        /// <param name="isAutoUpdateCheckEnabled">Specifies if the server allows automatic updates.</param>
        /// <param name="autoUpdateCheckSkipVersion">Specifies the skip version for automatic updates.</param>
        /// <param name="uciConnectionService">The uci connection service.</param>
        public UpdateService(bool isAutoUpdateCheckEnabled, string? autoUpdateCheckSkipVersion, IUciConnectionService? uciConnectionService = null)
            : this(isAutoUpdateCheckEnabled, autoUpdateCheckSkipVersion, string.Empty, uciConnectionService)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="UpdateService" /> class for a release channel.</summary>
        /// <param name="isAutoUpdateCheckEnabled">Specifies if the server allows automatic updates.</param>
        /// <param name="autoUpdateCheckSkipVersion">Specifies the skip version for automatic updates.</param>
        /// <param name="appReleaseChannel">The release channel of the installed client.</param>
        /// <param name="uciConnectionService">The uci connection service; taken from the resolver when it is registered later.</param>
        public UpdateService(bool isAutoUpdateCheckEnabled, string? autoUpdateCheckSkipVersion, string? appReleaseChannel,
            IUciConnectionService? uciConnectionService = null)
        {
            _appReleaseChannel = appReleaseChannel;
            _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();

            _logger = NLogConfigurator.GetLogger4CurrentClass();
            _isAutoUpdateCheckEnabled = isAutoUpdateCheckEnabled;
            _autoUpdateCheckSkipVersion = autoUpdateCheckSkipVersion;
            _newestUpdateChanged = new ReplaySubject<AppCastItem>(1);
            _updateStateChanged = new ReplaySubject<UpdateState>(1);

            UpdateState = UpdateState.None;

            SubscribeServerVersion(_uciConnectionService);
        }

        private void SubscribeServerVersion(IUciConnectionService? uciConnectionService)
        {
            uciConnectionService?.IsUciConnectedChanged.Throttle(TimeSpan.FromSeconds(1)).Where(isUciConnected => isUciConnected)
                                .Select(_ => uciConnectionService.GetServerVersion()).Where(serverVersion => serverVersion != null)!.Subscribe(InitializeSparkle!);
        }

        /// <summary>Gets the newest update observable.</summary>
        /// <value>The newest update observable.</value>
        public IObservable<AppCastItem?> NewestUpdateChanged => _newestUpdateChanged.AsObservable();

        /// <summary>Gets the update state observable.</summary>
        /// <value>The update state observable.</value>
        public IObservable<UpdateState> UpdateStateChanged => _updateStateChanged.AsObservable();

        /// <summary>Checks for update.</summary>
        /// <param name="ignoreSkippedVersions">If set to <c>true</c> [ignore skipped versions].</param>
        public async Task CheckUpdateAsync(bool ignoreSkippedVersions = true)
        {
            if (!TryInitializeSparkle())
            {
                return;
            }

            UpdateState = UpdateState.Checking;
            var updateInfoResult = await _sparkleUpdater.CheckForUpdatesQuietly(ignoreSkippedVersions);

            switch (updateInfoResult.Status)
            {
                case UpdateStatus.UserSkipped when ignoreSkippedVersions:
                    break;
                case UpdateStatus.UpdateNotAvailable when ignoreSkippedVersions:
                case UpdateStatus.CouldNotDetermine when ignoreSkippedVersions:
                    UpdateState = UpdateState.Unavailable;
                    break;
                case UpdateStatus.UserSkipped:
                case UpdateStatus.UpdateNotAvailable:
                case UpdateStatus.CouldNotDetermine:
                    UpdateState = UpdateState.None;
                    break;
            }

            _logger.Debug($"Status of check: {updateInfoResult.Status}");
        }

        /// <summary>Downloads the update.</summary>
        public async Task DownloadUpdateAsync()
        {
            _sparkleUpdater.DownloadStarted -= OnDownloadStarted;
            _sparkleUpdater.DownloadMadeProgress -= OnDownloadMadeProgress;
            _sparkleUpdater.DownloadFinished -= OnDownloadFinished;
            _sparkleUpdater.DownloadHadError -= OnDownloadHadError;

            _sparkleUpdater.DownloadStarted += OnDownloadStarted;
            _sparkleUpdater.DownloadMadeProgress += OnDownloadMadeProgress;
            _sparkleUpdater.DownloadFinished += OnDownloadFinished;
            _sparkleUpdater.DownloadHadError += OnDownloadHadError;

            await _sparkleUpdater.InitAndBeginDownload(NewestUpdate);
        }

        /// <summary>Installs the update.</summary>
        public void InstallUpdate()
        {
            _sparkleUpdater.PreparingToExit += OnPreparingToExit;
            _sparkleUpdater.InstallUpdate(NewestUpdate, _downloadPath);
            _isAutoUpdateCheckSkipVersionObsolete = true;
        }

        /// <summary>Handles the skip auto update.</summary>
        /// <param name="skipVersion">Specifies the skip version.</param>
        public void SkipAutoUpdateCheckVersion(string? skipVersion)
        {
            _autoUpdateCheckSkipVersion = skipVersion;
            _sparkleUpdater?.Configuration.SetVersionToSkip(skipVersion);
            _isAutoUpdateCheckSkipVersionObsolete = false;

            UpdateState = UpdateState.None;
            NewestUpdate = null;
        }

        /// <summary>Toggles the automatic update check configuration.</summary>
        /// <param name="isEnabled">Specifies if automatic update check is enabled.</param>
        public void ToggleAutoUpdateCheck(bool isEnabled)
        {
            _isAutoUpdateCheckEnabled = isEnabled;
        }

        /// <summary>Determines whether the skip version for automatic update check is obsolete.</summary>
        /// <returns><c>true</c> if the skip version for automatic update check is obsolete; otherwise, <c>false</c>.</returns>
        public bool IsAutoUpdateCheckSkipVersionObsolete()
        {
            return _isAutoUpdateCheckSkipVersionObsolete;
        }

        /// <summary>Resets the update state.</summary>
        public void ResetUpdateState()
        {
            if (UpdateState == UpdateState.Unavailable)
            {
                UpdateState = UpdateState.None;
            }
        }

        /// <summary>The updater is set up (once the server version is known), so the client can update itself.</summary>
        public bool CanUpdate => TryInitializeSparkle();

        /// <summary>An update was handed to the updater to be installed (the program is about to close for it).</summary>
        public bool IsUpdateInitialized() => _isUpdateInitialized;

        /// <summary>
        /// Hands the newest update of the app's release channel to the updater, which downloads and installs it
        /// (the updater runs on the updater's release channel); false when there is no update to install.
        /// </summary>
        public bool TryInitializeUpdater(string appReleaseChannel, string updaterReleaseChannel)
        {
            if (NewestUpdate == null || !TryInitializeSparkle())
            {
                return false;
            }

            _logger.Info($"Update {NewestUpdate.Version} of {appReleaseChannel ?? _appReleaseChannel}, updater {updaterReleaseChannel}");
            _isUpdateInitialized = true;
            DownloadUpdateAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    _logger.Error(t.Exception, "Download of the update failed");
                    UpdateState = UpdateState.Error;
                }
            }, TaskScheduler.Default);
            return true;
        }

        /// <summary>The updater, set up with the server version on the first need when the connection came up before.</summary>
        private bool TryInitializeSparkle()
        {
            if (_sparkleUpdater != null)
            {
                return true;
            }

            if (_uciConnectionService == null)
            {
                _uciConnectionService = Locator.Current.GetService<IUciConnectionService>();
                SubscribeServerVersion(_uciConnectionService);
            }

            var serverVersion = _uciConnectionService?.GetServerVersion();
            if (serverVersion != null)
            {
                InitializeSparkle(serverVersion);
            }

            return _sparkleUpdater != null;
        }

        private async void InitializeSparkle(global::System.Version serverVersion)
        {
            UnInitializeSparkle();

            _sparkleUpdater = new SparkleUpdater("https://www.update-cdn.example/cyteren/clients/Windows/appcast.xml", new Ed25519Checker(SecurityMode.Strict))
                              {
                                  AppCastHandler = new UpdateHandler(serverVersion),
                                  UserInteractionMode = UserInteractionMode.DownloadNoInstall,
                                  LogWriter = this
                              };

            _sparkleUpdater.UpdateDetected += OnUpdateDetected;

            if (!_isAutoUpdateCheckEnabled)
            {
                return;
            }

            SkipAutoUpdateCheckVersion(_autoUpdateCheckSkipVersion);
            await CheckUpdateAsync(false);
        }

        private void UnInitializeSparkle()
        {
            if (_sparkleUpdater == null)
            {
                return;
            }

            _sparkleUpdater.UpdateDetected -= OnUpdateDetected;
            _sparkleUpdater.Dispose();
        }

        private void SetUpdateInfo(List<AppCastItem>? updates)
        {
            if ((updates == null) || (updates.Any() == false))
            {
                return;
            }

            AppCastItem update = updates.First();
            _logger.Debug($"Update with the version {update.Version} is available. Published on {update.PublicationDate}");
            UpdateState = UpdateState.Available;
            NewestUpdate = update;
        }

        private void OnDownloadStarted(AppCastItem item, string? path)
        {
            UpdateState = UpdateState.DownloadStarted;
        }

        private void OnDownloadMadeProgress(object sender, AppCastItem item, ItemDownloadProgressEventArgs e)
        {
            UpdateState = UpdateState.DownloadProgress;
        }

        private void OnDownloadFinished(AppCastItem item, string path)
        {
            UpdateState = UpdateState.DownloadFinished;
            _downloadPath = path;

            if (_isUpdateInitialized)
            {
                InstallUpdate();
            }
        }

        private void OnDownloadHadError(AppCastItem item, string path, Exception exception)
        {
            UpdateState = UpdateState.Error;
        }

        private void OnPreparingToExit(object sender, CancelEventArgs e)
        {
            UpdateState = UpdateState.Ready;
        }

        private void OnUpdateDetected(object sender, UpdateDetectedEventArgs e)
        {
            SetUpdateInfo(e.AppCastItems);
        }

        public void PrintMessage(string message, params object[] arguments)
        {
            _logger.Debug("Sparkle " + message, arguments);
        }
    }
}
