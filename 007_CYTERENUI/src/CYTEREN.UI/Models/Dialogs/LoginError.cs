/*
 * Categories of login failure, with Unknown for any failure not otherwise named.
 */
namespace CYTEREN.UI.Models.Dialogs;

public enum LoginError
{
    InsufficientPermission,
    ServerUnavailable,
    ServerVersionInvalid,
    Unknown,
    User
}
