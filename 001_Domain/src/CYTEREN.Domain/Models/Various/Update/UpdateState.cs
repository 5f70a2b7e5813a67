namespace CYTEREN.Domain.Models.Various.Update
{
    /// <summary>
    /// Where the search for, download and installation of a client update stands.
    /// </summary>
    public enum UpdateState
    {
        None,
        Checking,
        Unavailable,
        Available,
        DownloadStarted,
        DownloadProgress,
        DownloadFinished,
        Error,
        Ready,
        UpdateAvailable,
        IsUpdateAvailable,
        /// <summary>
        /// Each alias has the same value as its target, so equality treats them as one, and a
        /// switch cannot list both.
        /// </summary>
        NotChecked = None,
        IsSearchingForUpdate = Checking,
        NoUpdateAvailable = Unavailable,
        NewVersionAvailable = Available
    }
}
