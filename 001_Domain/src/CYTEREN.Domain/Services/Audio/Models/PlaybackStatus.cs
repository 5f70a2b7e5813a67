/*
 * A snapshot of a file's playback: position, remaining and total time, and whether it is playing.
 */
namespace CYTEREN.Domain.Services.Audio.Models;

public class PlaybackStatus
{
    public TimeSpan CurrentTime { get; set; }
    public string FileId { get; set; }
    public bool IsPlaying { get; set; }
    public TimeSpan RemainingTime { get; set; }
    public TimeSpan TotalTime { get; set; }
}
