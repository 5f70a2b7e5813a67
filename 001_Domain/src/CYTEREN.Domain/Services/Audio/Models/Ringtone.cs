/*
 * Represents one ringtone file and publishes changes to its playing, internal and external flags
 * as observables.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Audio.Models;

public class Ringtone
{
    /// <summary>
    /// ReplaySubject(1) hands the latest value to late subscribers; nothing is replayed before the
    /// first change.
    /// </summary>
    private readonly ISubject<bool> _isPlayingChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isInternalChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isExternalChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> IsPlayingChanged => _isPlayingChanged.AsObservable();
    public IObservable<bool> IsInternalChanged => _isInternalChanged.AsObservable();
    public IObservable<bool> IsExternalChanged => _isExternalChanged.AsObservable();

    public string FilePath { get; }

    public bool IsCustom { get; }
    public bool IsPlaying { get; set; }
    public bool IsInternal { get; set; }
    public bool IsExternal { get; set; }

    public Ringtone(string filePath, bool isCustom)
    {
        FilePath = filePath;
        IsCustom = isCustom;
    }

    /// <summary>
    /// Emits only when the value actually changes. Because the flags start false,
    /// SetIsPlaying(false) on a new ringtone emits nothing. Assigning IsPlaying directly skips the
    /// notification, and the same holds for the other two flags.
    /// </summary>
    public void SetIsPlaying(bool isPlaying)
    {
        if (isPlaying == IsPlaying)
        {
            return;
        }

        IsPlaying = isPlaying;

        _isPlayingChanged.OnNext(isPlaying);
    }

    public void SetIsInternal(bool isInternal)
    {
        if (isInternal == IsInternal)
        {
            return;
        }

        IsInternal = isInternal;

        _isInternalChanged.OnNext(isInternal);
    }

    public void SetIsExternal(bool isExternal)
    {
        if (isExternal == IsExternal)
        {
            return;
        }

        IsExternal = isExternal;

        _isExternalChanged.OnNext(isExternal);
    }
}
