/*
 * Holds busy-light settings: an on/off flag, a selected ringing sound and a ringing volume. It
 * exposes the available sound names read-only and runs a ringing test that can be started with a
 * given sound and volume and then stopped.
 */
namespace CYTEREN.Domain.Services.BusyLight;

public interface IBusyLightService
{
	bool UseKuandoBusyLight
	{
		get;
		set;
	}

	List<string> BusyLightRingingSounds
	{
		get;
	}

	string BusyLightRingingSound
	{
		get;
		set;
	}

	int BusyLightRingingVolume
	{
		get;
		set;
	}

	void StartRingingTest(string ringingSoundName, int ringingVolume);
	void StopRingingTest();
}
