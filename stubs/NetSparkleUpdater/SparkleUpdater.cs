// Stand-in for NetSparkleUpdater's SparkleUpdater (app-cast software updater, 2.x API). No network:
// the app cast is never fetched, every check answers that no update is available, and a download
// request reports an error because there is nothing to download.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public class SparkleUpdater : IDisposable
{
    public SparkleUpdater(string appCastUrl, ISignatureVerifier signatureVerifier)
    {
    }

    public IAppCastHandler AppCastHandler { get; set; }
    public UserInteractionMode UserInteractionMode { get; set; }
    public ILogger LogWriter { get; set; }
    public Configuration Configuration { get; } = new();

    // No update is ever detected, downloaded or installed, so these are never raised.
    public event UpdateDetected UpdateDetected { add { } remove { } }
    public event DownloadEvent DownloadStarted { add { } remove { } }
    public event DownloadProgressEvent DownloadMadeProgress { add { } remove { } }
    public event DownloadEvent DownloadFinished { add { } remove { } }
    public event EventHandler<CancelEventArgs> PreparingToExit { add { } remove { } }

    public event DownloadErrorEvent DownloadHadError;

    public Task<UpdateInfo> CheckForUpdatesQuietly(bool ignoreSkippedVersions = false)
    {
        LogWriter?.PrintMessage("No update available");
        return Task.FromResult(new UpdateInfo(UpdateStatus.UpdateNotAvailable));
    }

    public Task InitAndBeginDownload(AppCastItem item)
    {
        DownloadHadError?.Invoke(item, null, new InvalidOperationException("No update available to download"));
        return Task.CompletedTask;
    }

    /// <summary>Nothing was downloaded, so there is nothing to install.</summary>
    public void InstallUpdate(AppCastItem item, string downloadPath = null)
    {
    }

    public void Dispose()
    {
    }
}
