/*
 * Pairs a connection flag with the user's details, which may be null.
 */
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.UI.ViewModels.OwnPresence;

public record ConnectionPresenceResult(bool IsConnected, UserDetails? UserDetails);
