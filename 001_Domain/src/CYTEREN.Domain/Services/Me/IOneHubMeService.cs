/*
 * Contract for the logged-in user's account, permissions, phones, signal numbers, call waiting,
 * do-not-disturb, presence message and avatar.
 */
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.User.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Me;

public interface IOneHubMeService
{
    /// <summary>
    /// Raises a permission only when its grant differs from the one last recorded, not for every
    /// query.
    /// </summary>
    IObservable<OneHubPermission> PermissionChanged { get; }
    IObservable<OneHubPhone> PrimaryPhoneChanged { get; }
    IObservable<OneHubSignalPhoneNumber?> SignalPhoneNumberChanged { get; }
    OneHubUser User { get; }
    IObservable<OneHubUser> UserChanged { get; }
    IObservable<IChangeSet<OneHubPhone, string>> ConnectPhones();
    IObservable<IChangeSet<OneHubSignalPhoneNumber, string>> ConnectSignalPhoneNumbers();
    Task DeleteAvatarAsync();
    /// <summary>
    /// Returns whether the permission is granted, after asking the server for it if needed.
    /// </summary>
    Task<bool> EnsurePermissionGrantedAsync(string permission);
    Task<bool> GetCallWaitingIndicationAsync();
    Task<OneHubPhoneNumbersConfig> GetPhoneNumbersConfigAsync();
    Task<List<OneHubPhone>> GetPhonesAsync();
    Task<bool> HasLoginPermissionAsync();
    bool IsPermissionGranted(string permission);
    bool IsUserMe(string userId);
    Task SetCallWaitingIndicationAsync(bool enabled);
    Task SetChatPresenceMessageAsync(string chatPresenceMessage);
    Task SetDoNotDisturbAsync(bool enabled);
    Task SetPrimaryPhoneAsync(string phoneId);
    Task SetSignalPhoneNumberAsync(string phoneNumberId);
    Task UpdateAvatarAsync(byte[] avatar);
}
