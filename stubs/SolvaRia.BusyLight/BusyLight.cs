// Stand-in for SolvaRia.BusyLight, the maker's wrapper of the Kuando Busylight USB light.
// No light is attached: the mode and the ringing settings the caller sets are kept, nothing is shown
// or played, and there are no ringing sounds to choose from.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolvaRia.BusyLight;

public enum BusyLightMode
{
    Off,
    Available,
    DoNotDisturb,
    LocalRinging,
    Ringing,
    Talking,
    QueuePause,
    Unavailable,
    SteadyBlue,
    SteadyRed,
    BlinkingBlueOrange,
    BlinkingBlueSlow,
    BlinkingOrangeFast,
    BlinkingOrangeSlow,
}

public class BusyLight
{
    public BusyLight(string applicationName)
    {
    }

    public BusyLightMode Mode { get; private set; } = BusyLightMode.Off;

    public bool UseBusyLight { get; set; }

    /// <summary>The sounds the attached light offers; none without a light.</summary>
    public List<string> BusyLightRingingSounds { get; } = new();

    public string BusyLightRingingSound { get; set; } = string.Empty;

    public int BusyLightRingingVolume { get; set; }

    public Task SetModeAsync(BusyLightMode mode)
    {
        Mode = mode;
        return Task.CompletedTask;
    }

    /// <summary>Without a light there is nothing to play.</summary>
    public void StartRingingTest(string ringingSoundName, int ringingVolume)
    {
    }

    public void StopRingingTest()
    {
    }
}
