/*
 * Collects the log files, the settings files and optionally the audio recordings, together with a
 * comment text, into a zip under the user's documents for support. The whole job runs as a
 * thread-pool task. A cancellation returns null, and any other exception is logged and also
 * returns null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;

namespace CYTEREN.UI.Utils
{
    /// <summary>The support package: the log files, the settings files and a note (case, comment, version), zipped for the support.</summary>
    public static class SupportUtils
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        private static readonly string[] AudioFilePatterns = { "*.wav" };

        /// <summary>
        /// Writes the package into a new folder under the user's documents (with <paramref name="includeAudioFiles"/>
        /// also the audio recordings of the log folder) and returns that folder; null if it failed or was cancelled.
        /// </summary>
        public static async Task<string> CreateSupportPackageAsync(string caseId, string comment, bool includeAudioFiles, CancellationToken cancellationToken = default)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Example: the case id " A1 " gives "CYTEREN_Support_A1_" followed by the
                    // timestamp in yyyyMMdd_HHmmss; a blank case id leaves out both the case part
                    // and its underscore.
                    var name = $"CYTEREN_Support_{(string.IsNullOrWhiteSpace(caseId) ? string.Empty : caseId.Trim() + "_")}{DateTime.Now:yyyyMMdd_HHmmss}";
                    var packageFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CYTEREN Support", name);
                    // The content folder sits inside the package folder under the same name; it is
                    // deleted after zipping, which leaves only the zip in the package folder.
                    var contentFolder = Directory.CreateDirectory(Path.Combine(packageFolder, name)).FullName;

                    CopyFiles(LogUtils.LogFolderPath, Path.Combine(contentFolder, "Logs"), "*.log", cancellationToken);
                    CopyFiles(CommonUtils.GetSettingsPath(), Path.Combine(contentFolder, "Settings"), "*.xml", cancellationToken);
                    if (includeAudioFiles)
                    {
                        foreach (var pattern in AudioFilePatterns)
                        {
                            CopyFiles(LogUtils.LogFolderPath, Path.Combine(contentFolder, "Audio"), pattern, cancellationToken);
                        }
                    }

                    // The note holds the case id exactly as given, untrimmed, unlike the folder
                    // name.
                    File.WriteAllText(Path.Combine(contentFolder, "Comment.txt"),
                        $"Case: {caseId}{Environment.NewLine}Version: {AssemblyUtils.Version}{Environment.NewLine}Created: {DateTime.Now:O}{Environment.NewLine}{Environment.NewLine}{comment}");

                    // A cancellation that arrives after the last per-file check stops the job
                    // here, before the zip is made.
                    cancellationToken.ThrowIfCancellationRequested();
                    ZipFile.CreateFromDirectory(contentFolder, Path.Combine(packageFolder, name + ".zip"));
                    Directory.Delete(contentFolder, true);
                    return packageFolder;
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        private static void CopyFiles(string sourceFolder, string targetFolder, string pattern, CancellationToken cancellationToken)
        {
            // A missing source folder is skipped silently and no target folder is created, so the
            // package then lacks that part.
            if (!Directory.Exists(sourceFolder))
            {
                return;
            }

            Directory.CreateDirectory(targetFolder);
            foreach (var file in Directory.EnumerateFiles(sourceFolder, pattern))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // ReadWrite and Delete sharing let the copy open files that are still open for
                // writing elsewhere, as log files may be.
                using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                // File.Create overwrites a file of the same name, so when patterns overlap the
                // later copy wins.
                using var target = File.Create(Path.Combine(targetFolder, Path.GetFileName(file)));
                source.CopyTo(target);
            }
        }
    }
}
