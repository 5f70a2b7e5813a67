namespace CYTEREN.Domain.Services.Neon;

/// <summary>
/// The newer layer's NEON service: registered by the program's start; the UI calls nothing on it (the NEON launcher
/// and its token are <see cref="NeonService"/>'s).
/// </summary>
public class OneHubNeonService : IOneHubNeonService
{
}
