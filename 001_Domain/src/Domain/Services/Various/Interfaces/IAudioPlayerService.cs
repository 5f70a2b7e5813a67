using System.IO;

namespace CYTEREN.Domain.Services.Various.Interfaces;

public interface IAudioPlayerService
{
	IObservable<TimeSpan> TotalTimeChanged { get; }
	IObservable<TimeSpan> CurrentTimeChanged { get; }
	IObservable<TimeSpan> RemainingTimeChanged { get; }
	IObservable<bool> IsPlayingChanged { get; }

	Task PlayAsync(FileStream fileStream);
	Task PlayAsync(string filePath);
	void Stop();
	void Pause();
	bool TryResume();
	void ChangePosition(double seconds);
	bool IsPaused();
}
