/*
 * Reasons a login or connection ended. NeedsLogout holds for every code except Success and
 * AutomaticLoginCanceled. UserDataInvalid, UnauthenticatedGrpc and RefreshTokenExpired count as
 * authentication errors.
 */
namespace CYTEREN.Domain.Services.Connection;

public enum ConnectionStateCode
{
    AutomaticLoginCanceled,
    ConnectionFailed,
    DisconnectTimeout,
    FeatureAutoProvisioningMissing,
    FeatureUciMissing,
    GrpcConnectionFailed,
    InsufficientPermission,
    InvalidServerVersion,
    NewLoginIncoming,
    RefreshTokenExpired,
    ResourceExhausted,
    ServerUnavailable,
    Success,
    SoftPhoneLicenseRequired,
    SoftPhoneRegisteredElseWhere,
    TerminalServerLicenseError,
    UnauthenticatedGrpc,
    UnknownError,
    UserDataInvalid
}
