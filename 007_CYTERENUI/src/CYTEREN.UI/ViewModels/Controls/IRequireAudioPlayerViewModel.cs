/*
 * For view models that carry an audio player: it reports whether the item is a recorded call and
 * tries to give the audio file's id, timestamp and optional voicemail folder.
 */
using System;
using CYTEREN.Domain.Services.Voicemail.Models;

namespace CYTEREN.UI.ViewModels.Controls
{
    public interface IRequireAudioPlayerViewModel
    {
        AudioPlayerViewModel AudioPlayerViewModel { get; }

        bool IsRecordedCall { get; }

        bool TryGetAudioFileInfo(out string id, out DateTime timestamp, out OneHubVoicemailFolder? voiceMailFolder);
    }
}
