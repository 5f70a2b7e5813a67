/*
 * Exposes a single call that initializes the headset SDKs.
 */
namespace CYTEREN.Domain.Services.Headsets;

public interface IHeadsetService
{
	void InitializeHeadsetSdks();
}
