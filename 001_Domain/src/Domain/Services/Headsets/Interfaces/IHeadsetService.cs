namespace CYTEREN.Domain.Services.Headsets.Interfaces;

public interface IHeadsetService
{
	void InitializeHeadsetSdks();
}
