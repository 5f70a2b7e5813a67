// Stand-in for the types around NetSparkleUpdater's SparkleUpdater (app-cast software updater, 2.x API).
using System;
using System.Collections.Generic;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    /// <summary>One offered version of the application, as an app cast lists it.</summary>
    public class AppCastItem
    {
        public string AppName { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public DateTime PublicationDate { get; set; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(UpdateStatus status)
        {
            Status = status;
        }

        public UpdateStatus Status { get; }
    }

    /// <summary>The updater's settings that the client changes.</summary>
    public class Configuration
    {
        public string VersionToSkip { get; private set; }

        public void SetVersionToSkip(string version)
        {
            VersionToSkip = version;
        }
    }
}

namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateNotAvailable,
        UserSkipped,
        CouldNotDetermine,
    }

    public enum UserInteractionMode
    {
        DownloadNoInstall,
    }

    public enum SecurityMode
    {
        Strict,
    }
}

namespace NetSparkleUpdater.Events
{
    public class UpdateDetectedEventArgs : EventArgs
    {
        public List<AppCastItem> AppCastItems { get; set; }
    }

    public class ItemDownloadProgressEventArgs : EventArgs
    {
    }

    public delegate void UpdateDetected(object sender, UpdateDetectedEventArgs e);
    public delegate void DownloadEvent(AppCastItem item, string path);
    public delegate void DownloadProgressEvent(object sender, AppCastItem item, ItemDownloadProgressEventArgs e);
    public delegate void DownloadErrorEvent(AppCastItem item, string path, Exception exception);
}

namespace NetSparkleUpdater.Interfaces
{
    /// <summary>Receives the updater's log lines.</summary>
    public interface ILogger
    {
        void PrintMessage(string message, params object[] arguments);
    }

    /// <summary>Reads and filters the app cast; the stand-in reads none, so it asks nothing of it.</summary>
    public interface IAppCastHandler
    {
    }

    public interface ISignatureVerifier
    {
    }
}

namespace NetSparkleUpdater.SignatureVerifiers
{
    /// <summary>Checks the Ed25519 signatures of app casts and downloads; nothing is downloaded here.</summary>
    public class Ed25519Checker : ISignatureVerifier
    {
        public Ed25519Checker(SecurityMode securityMode)
        {
        }
    }
}
