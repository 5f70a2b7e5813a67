/*
 * Immutable record pairing a connection identifier with its connected state.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Login;

public record LoginConnectionInfo(string ConnectionId, bool IsConnected);
