/*
 * Dialog view model that shows one transcription in a web view, exposing an authenticated URI for
 * its frontend page through the reactive Uri property.
 */
namespace CYTEREN.UI.ViewModels.Dialogs;

using System.Reactive.Concurrency;
using Base;
using ReactiveUI.Fody.Helpers;
using UI.Services.Dialogs.Models;
using UI.Utils;
using Utils;
using CYTEREN.UI.Utils;

public class TranscriptionPopupViewModel : DialogViewModel
{
    public override DialogProperties? DialogProperties => new()
    {
        Title = string.Empty,
        Width = 980,
        Height = 650
    };

    [Reactive]
    public Uri? Uri { get; set; }

    private readonly NLog.Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private bool _disposed;

    public TranscriptionPopupViewModel(string transcriptionId, IScheduler? scheduler = null)
    {
        // The id is appended to a relative path, so an id of "42" requests the authenticated URI
        // for "transcription-client-frontend/42".
        this.Uri = WebViewUtils.GetAuthenticatedWebViewUri($"transcription-client-frontend/{transcriptionId}");
    }

    protected override void Dispose(bool disposing)
    {
        if (!this._disposed)
        {
            this._disposed = true;
        }

        base.Dispose(disposing);
    }
}
