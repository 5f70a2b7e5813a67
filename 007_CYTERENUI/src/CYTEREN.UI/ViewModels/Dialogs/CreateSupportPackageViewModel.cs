/*
 * Dialog view model that builds a support package. On submit it passes the case id, comment and
 * audio flag to SupportUtils.CreateSupportPackageAsync, then opens the returned folder in the file
 * explorer. One CancellationTokenSource, created in the constructor, is shared by submit, cancel
 * and dispose: cancel signals it, and dispose releases it.
 */
namespace CYTEREN.UI.ViewModels.Dialogs;

using System.Threading;
using Base;
using Localization;
using ReactiveUI.Fody.Helpers;
using UI.Services.Dialogs.Models;
using UI.Various;
using Utils;
using CYTEREN.Utils;

public class CreateSupportPackageViewModel : DialogViewModel
{
    public override DialogType DialogType => DialogType.OverlappedClose;

    public override DialogProperties? DialogProperties => new()
    {
        Title = LocalizationResource.CommonCreateSupportPackage,
        Width = 800,
        Height = 550
    };

    [Reactive]
    public bool IsCreating { get; set; }

    [Reactive]
    public bool TraceLocalAudioEnabled { get; set; }

    [Reactive]
    public bool IncludeAudioFiles { get; set; }

    public string? CaseId { get; set; }

    public string? Comment { get; set; }

    private readonly NLog.Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private bool _disposed;
    private CancellationTokenSource? _cancellationTokenSource;

    public CreateSupportPackageViewModel()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        
        // The trace toggle starts from the stored settings, and this class never writes it back.
        this.TraceLocalAudioEnabled = SettingsManager.Settings.TraceLocalAudio;

        this.Comment = LocalizationResource.CreateSupportPackageCommentDefault;
    }

    protected override async Task<bool> SubmitAsyncEx()
    {
        // IsCreating stays true for the whole await, so the view can show progress while the
        // package is built.
        this.IsCreating = true;

        var supportPackageFolder = await SupportUtils.CreateSupportPackageAsync(this.CaseId, this.Comment, this.IncludeAudioFiles, cancellationToken: this._cancellationTokenSource!.Token);

        this.IsCreating = false;

        // A null or empty path means no package was produced, so the submit reports failure and no
        // explorer window opens.
        if (string.IsNullOrEmpty(supportPackageFolder)) return false;

        ProcessUtils.OpenExplorer(supportPackageFolder);

        return true;
    }

    protected override bool CancelEx()
    {
        try
        {
            // Any exception from Cancel is logged and not rethrown, so the base cancel handling
            // always runs.
            this._cancellationTokenSource?.Cancel();
        }
        catch (Exception ex)
        {
            this._logger.Error(ex);
        }

        return base.CancelEx();
    }

    protected override void Dispose(bool disposing)
    {
        if (!this._disposed)
        {
            if (disposing)
            {
                this._cancellationTokenSource?.Dispose();
                // After this the field is null, so a later CancelEx call skips Cancel through the
                // null-conditional operator.
                this._cancellationTokenSource = null;
            }
            this._disposed = true;
        }
        base.Dispose(disposing);
    }
}
