/*
 * Wraps NetSparkle updates. The updater is initialized with app and updater release channels, then
 * checks, downloads and installs updates. It can also skip a version, toggle the automatic check,
 * tell whether the skipped version is obsolete and reset the state, with observables for the
 * newest AppCastItem and the update state.
 */
using NetSparkleUpdater;
using CYTEREN.Domain.Models.Various.Update;

namespace CYTEREN.Domain.Services.Update;

public interface IUpdateService
{
    IObservable<AppCastItem> NewestUpdateChanged { get; }
    IObservable<UpdateState> UpdateStateChanged { get; }

    /// <summary>
    /// ignoreSkippedVersions defaults to true.
    /// </summary>
    Task CheckUpdateAsync(bool ignoreSkippedVersions = true);
    Task DownloadUpdateAsync();
    void InstallUpdate();

    void SkipAutoUpdateCheckVersion(string skipVersion);
    void ToggleAutoUpdateCheck(bool isEnabled);

    bool IsAutoUpdateCheckSkipVersionObsolete();
    void ResetUpdateState();

    bool CanUpdate { get; }
    bool IsUpdateInitialized();
    /// <summary>
    /// Reports success as a bool; IsUpdateInitialized and CanUpdate let callers check state before
    /// checking or downloading.
    /// </summary>
    bool TryInitializeUpdater(string appReleaseChannel, string updaterReleaseChannel);
}
