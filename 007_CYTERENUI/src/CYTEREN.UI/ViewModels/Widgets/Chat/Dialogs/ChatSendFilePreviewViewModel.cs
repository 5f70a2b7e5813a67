/*
 * Preview dialog for a file about to be sent. It shows the file name and, for image files, an
 * image Uri along with a command that opens the image in an external viewer through ProcessUtils.
 */
using System;
using System.IO;
using System.Reactive;
using ReactiveUI;
using SolvaRia.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs
{
    public class ChatSendFilePreviewViewModel : DialogViewModel
    {
        private bool _disposed;
        
        public override DialogType DialogType => DialogType.OverlappedClose;
        public override DialogProperties? DialogProperties => new()
        {
            Title = LocalizationResource.TitleChatSendFilePreview,
            Width = 500,
            Height = 400
        };

        public string FileName { get; }
        public Uri ImageUri { get; }
        
        public ReactiveCommand<Unit, Unit> CommandOpenImage { get; }
        
        public ChatSendFilePreviewViewModel(string filePath)
        {
            // Only the name is kept. For example, "C:\\docs\\photo.png" becomes "photo.png".
            FileName = Path.GetFileName(filePath);

            // ImageUri stays null for files that are not images. The Uri constructor throws
            // UriFormatException for a relative path, so filePath must be absolute.
            if (filePath.IsImageFilename())
            {
                ImageUri = new Uri(filePath);
            }
            
            CommandOpenImage = ReactiveCommand.Create(OpenImageViewer);
        }
        
        /// <summary>
        /// LocalPath turns the file Uri back into a filesystem path for the viewer process.
        /// </summary>
        private void OpenImageViewer()
        {
            ProcessUtils.TryOpenProcess(ImageUri.LocalPath);
        }
        
        protected override void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    CommandOpenImage?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
