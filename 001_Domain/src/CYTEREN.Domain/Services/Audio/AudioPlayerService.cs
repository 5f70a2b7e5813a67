using System;
using global::System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using CYTEREN.Domain.Services.Audio.Models;

namespace CYTEREN.Domain.Services.Audio
{
    /// <summary>
    /// Plays one audio file at a time (a voicemail or a recorded call) on the configured speaker and tells where it stands.
    /// </summary>
    public class AudioPlayerService : IAudioPlayerService, IDisposable
    {
        private readonly ISubject<PlaybackStatus> _playbackStatusChanged = new ReplaySubject<PlaybackStatus>(1);

        public global::System.IObservable<PlaybackStatus> PlaybackStatusChanged => _playbackStatusChanged.AsObservable();

        private bool _isPlaybackStopped;
        private IWavePlayer _waveOut;
        private WaveFileReader _waveFileReader;
        private string _fileId;
        private FileStream _fileStream;
        private string _deviceName;
        private bool _preferDefaultCommunicationDevice;

        public void SetAudioDeviceSettings(string deviceName, bool preferDefaultCommunicationDevice)
        {
            _deviceName = deviceName;
            _preferDefaultCommunicationDevice = preferDefaultCommunicationDevice;
        }

        /// <summary>
        /// Starte Playback eines wav-Files und aktualisiere TotalTime, CurrentTime, RemainingTime periodisch.
        /// </summary>
        /// <param name="filePath">Der aktuell gewählte Dateiname inkl. Pfad.</param>
        /// <param name="fileId">Die Id der Datei, unter der der Fortschritt gemeldet wird.</param>
        public async Task PlayAsync(string filePath, string fileId)
        {
            // The file is opened before the current playback is released, so a missing or locked
            // file throws while the old playback keeps going. The share flags let others write or
            // delete the file during playback.
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

            // Dispose also resets _isPlaybackStopped, which the loop below needs to run.
            Dispose();
            _fileStream = fileStream;
            _fileId = fileId;
            _waveOut = CreateWavePlayer();
            _waveFileReader = new WaveFileReader(fileStream);
            // Subscribed before Play so the end of the file is always seen.
            _waveOut.PlaybackStopped += OnPlaybackStopped;
            _waveOut.Init(_waveFileReader);
            _waveOut.Play();

            // The loop ends when this player stops or a newer PlayAsync replaces it, so an older
            // call's task finishes. While paused it keeps publishing IsPlaying false every 100 ms.
            IWavePlayer waveOut = _waveOut;
            while (!_isPlaybackStopped && ReferenceEquals(waveOut, _waveOut))
            {
                PublishStatus(_waveOut.PlaybackState == PlaybackState.Playing);
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Stoppe das laufende Playback.
        /// </summary>
        public Task StopAsync()
        {
            // Nothing is published here; the PlaybackStopped handler sends the final status.
            _waveOut?.Stop();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pausiere das laufende Playback.
        /// </summary>
        public Task PauseAsync()
        {
            _waveOut?.Pause();
            PublishStatus(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Bei pausiertem Playback derselben Datei: Fahre Playback an der aktuellen Position fort.
        /// </summary>
        /// <returns>Wird true zurückgegeben, war das Playback pausiert, sonst false.</returns>
        public Task<bool> TryResumeAsync(string fileId)
        {
            // Resumes only the same file and only when paused; after a stop the caller must call
            // PlayAsync again.
            if (_fileId == fileId && _waveOut?.PlaybackState == PlaybackState.Paused)
            {
                _waveOut.Play();

                PublishStatus(true);

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Changes the position of the playing stream.
        /// </summary>
        /// <param name="seconds">The position of the stream as seconds. If the position is out of the range of the stream the position is set to the start or end of the stream.</param>
        public Task ChangePositionAsync(double seconds)
        {
            if (_waveFileReader == null || _waveOut == null)
            {
                return Task.CompletedTask;
            }

            // Neue PositionBytes berechnen:
            // https://github.com/naudio/NAudio/wiki/Jump-in-a-WaveFileReader
            double newPositionBytes = seconds * _waveFileReader.WaveFormat.AverageBytesPerSecond;
            // Rounding down to a whole block avoids starting mid-sample. At 16000 bytes/s and
            // BlockAlign 2, 1.00001 s gives 16000.16 bytes, minus 0.16, so 16000. Negative input
            // clamps to 0 and past the end clamps to Length.
            double moduloBytes = newPositionBytes % _waveFileReader.WaveFormat.BlockAlign;
            double correctedPositionBytes = Math.Max(0, Math.Min(_waveFileReader.Length, newPositionBytes - moduloBytes));
            _waveFileReader.Position = (long)correctedPositionBytes;

            // Audio-Stream mit neuer Position fortsetzen:
            _waveOut.Play();

            // Play here also resumes paused playback.
            PublishStatus(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The configured speaker (or the default communication speaker, if preferred); else the system's default output.
        /// </summary>
        private IWavePlayer CreateWavePlayer()
        {
            using var deviceEnumerator = new MMDeviceEnumerator();
            // When the communication device is preferred, the device name is ignored. An empty or
            // unmatched name gives null and falls back to WaveOutEvent on the default output.
            MMDevice device = _preferDefaultCommunicationDevice
                ? deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Communications)
                : deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                    .FirstOrDefault(endpoint => !string.IsNullOrEmpty(_deviceName) && endpoint.FriendlyName == _deviceName);
            return device != null ? new WasapiOut(device, AudioClientShareMode.Shared, true, 100) : new WaveOutEvent();
        }

        private void PublishStatus(bool isPlaying)
        {
            _playbackStatusChanged.OnNext(new PlaybackStatus
            {
                FileId = _fileId,
                IsPlaying = isPlaying,
                CurrentTime = _waveFileReader?.CurrentTime ?? TimeSpan.Zero,
                TotalTime = _waveFileReader?.TotalTime ?? TimeSpan.MaxValue,
                RemainingTime = _waveFileReader != null ? _waveFileReader.TotalTime - _waveFileReader.CurrentTime : TimeSpan.Zero
            });
        }

        // Reset mittels Stop oder am Ende des Files
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            ((IWavePlayer)sender).PlaybackStopped -= OnPlaybackStopped;
            // Unsubscribing first makes each player report at most once. A stop from a replaced
            // player is dropped here.
            if (!ReferenceEquals(sender, _waveOut))
            {
                return;
            }

            // Ends the polling loop in PlayAsync.
            _isPlaybackStopped = true;
            _playbackStatusChanged.OnNext(new PlaybackStatus { FileId = _fileId, TotalTime = TimeSpan.MaxValue });
        }

        /// <summary>
        /// The player is released before the reader and stream it reads from.
        /// </summary>
        public void Dispose()
        {
            _waveOut?.Dispose();
            _waveFileReader?.Dispose();
            _fileStream?.Dispose();
            _isPlaybackStopped = false;
        }
    }
}
