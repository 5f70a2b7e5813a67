using System;
using global::System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NAudio.Wave;
using CYTEREN.Domain.Services.Various.Interfaces;

namespace CYTEREN.Domain.Services.Various
{
    public class AudioPlayerService : IAudioPlayerService, IDisposable
    {
        private readonly ISubject<TimeSpan> _totalTimeChanged = new ReplaySubject<TimeSpan>(1);

        public global::System.IObservable<TimeSpan> TotalTimeChanged => _totalTimeChanged.AsObservable();
        private readonly ISubject<TimeSpan> _currentTimeChanged = new ReplaySubject<TimeSpan>(1);

        public global::System.IObservable<TimeSpan> CurrentTimeChanged => _currentTimeChanged.AsObservable();
        private readonly ISubject<TimeSpan> _remainingTimeChanged = new ReplaySubject<TimeSpan>(1);

        public global::System.IObservable<TimeSpan> RemainingTimeChanged => _remainingTimeChanged.AsObservable();

        private readonly ISubject<bool> _isPlayingChanged = new ReplaySubject<bool>(1);
        
        public global::System.IObservable<bool> IsPlayingChanged => _isPlayingChanged.AsObservable().DefaultIfEmpty(false);

        private bool _isPlaybackStopped;
        private WaveOutEvent _waveOut;
        private WaveFileReader _waveFileReader;

        public AudioPlayerService()
        {
            _totalTimeChanged.OnNext(TimeSpan.MaxValue);
        }

        /// <summary>
        /// Starte Playback eines wav-Files und aktualisiere TotalTime, CurrentTime, RemainingTime periodisch.
        /// </summary>
        /// <param name="fileStream">Der aktuell gewählte Dateistream.</param>
        public async Task PlayAsync(FileStream fileStream)
        {
            Dispose();
            _waveOut = new WaveOutEvent();
            _waveFileReader = new WaveFileReader(fileStream);
            _waveOut.PlaybackStopped += OnPlaybackStopped;
            _totalTimeChanged.OnNext(_waveFileReader.TotalTime);
            _waveOut.Init(_waveFileReader);
            _waveOut.Play();

            _isPlayingChanged.OnNext(true);

            while (!_isPlaybackStopped)
            {
                _currentTimeChanged.OnNext(_waveFileReader.CurrentTime);
                _remainingTimeChanged.OnNext(_waveFileReader.TotalTime - _waveFileReader.CurrentTime);
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Starte Playback eines wav-Files und aktualisiere TotalTime, CurrentTime, RemainingTime periodisch.
        /// </summary>
        /// <param name="filePath">Der aktuell gewählte Dateiname inkl. Pfad.</param>
        public async Task PlayAsync(string filePath)
        {
            await using FileStream fileStream = global::System.IO.File.OpenRead(path: filePath);

            await PlayAsync(fileStream);
        }

        /// <summary>
        /// Stoppe das laufende Playback.
        /// </summary>
        public void Stop()
        {
            _waveOut?.Stop();
        }

        /// <summary>
        /// Pausiere das laufende Playback.
        /// </summary>
        public void Pause()
        {
            _waveOut?.Pause();
            _isPlayingChanged.OnNext(false);
        }

        /// <summary>
        /// Bei pausiertem Playback: Fahre Playback an der aktuellen Position fort.
        /// </summary>
        /// <returns>Wird true zurückgegeben, war das Playback pausiert, sonst false.</returns>
        public bool TryResume()
        {
            if (_waveOut?.PlaybackState == PlaybackState.Paused)
            {
                _waveOut?.Play();

                _isPlayingChanged.OnNext(true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes the position of the playing stream.
        /// </summary>
        /// <param name="seconds">The position of the stream as seconds. If the position is out of the range of the stream the position is set to the start or end of the stream.</param>
        public void ChangePosition(double seconds)
        {
            if (_waveFileReader == null || _waveOut == null)
            {
                return;
            }

            // Neue PositionBytes berechnen:
            // https://github.com/naudio/NAudio/wiki/Jump-in-a-WaveFileReader
            double newPositionBytes = seconds * _waveFileReader.WaveFormat.AverageBytesPerSecond;
            double moduloBytes = newPositionBytes % _waveFileReader.WaveFormat.BlockAlign;
            double correctedPositionBytes = Math.Max(0, Math.Min(_waveFileReader.Length, newPositionBytes - moduloBytes));
            _waveFileReader.Position = (long)correctedPositionBytes;

            // Audio-Stream mit neuer Position fortsetzen:
            _waveOut.Play();

            _isPlayingChanged.OnNext(true);
        }

        /// <summary>
        /// Ist das Playback aktuell pausiert?
        /// </summary>
        /// <returns>Wird true zurückgegeben, war das Playback pausiert, sonst false.</returns>
        public bool IsPaused()
        {
            return _waveOut?.PlaybackState == PlaybackState.Paused;
        }

        // Reset mittels Stop oder am Ende des Files
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            _isPlaybackStopped = true;
            _waveOut.PlaybackStopped -= OnPlaybackStopped;
            _totalTimeChanged.OnNext(TimeSpan.MaxValue);
            _currentTimeChanged.OnNext(TimeSpan.Zero);
            _remainingTimeChanged.OnNext(TimeSpan.Zero);
            _isPlayingChanged.OnNext(false);
        }

        public void Dispose()
        {
            _waveOut?.Dispose();
            _waveFileReader?.Dispose();
            _isPlaybackStopped = false;
        }
    }
}
