using Grpc.Core;

namespace CYTEREN.Domain.Services.Connection;

public static class ConnectionStateCodeExtensions
{
    /// <summary>
    /// Whether a login that ended with this error leaves a half-made connection that has to be closed.
    /// </summary>
    public static bool NeedsLogout(this ConnectionStateCode connectionStateCode) =>
        connectionStateCode is not (ConnectionStateCode.Success or ConnectionStateCode.AutomaticLoginCanceled);

    /// <summary>
    /// Whether the error refuses the user's credentials, so that they must not be used again.
    /// </summary>
    public static bool IsAuthenticationError(this ConnectionStateCode connectionStateCode) =>
        connectionStateCode is ConnectionStateCode.UserDataInvalid or ConnectionStateCode.UnauthenticatedGrpc
            or ConnectionStateCode.RefreshTokenExpired;

    /// <summary>
    /// The connection error a failed server request stands for.
    /// </summary>
    public static ConnectionStateCode ToConnectionError(this RpcException rpcException) => rpcException.StatusCode switch
    {
        StatusCode.Unauthenticated => ConnectionStateCode.UnauthenticatedGrpc,
        StatusCode.PermissionDenied => ConnectionStateCode.InsufficientPermission,
        StatusCode.ResourceExhausted => ConnectionStateCode.ResourceExhausted,
        StatusCode.Unavailable => ConnectionStateCode.ServerUnavailable,
        _ => ConnectionStateCode.GrpcConnectionFailed
    };
}
