/*
 * Answers capability questions from the permissions the UCI connection reports. The call journal
 * needs the "calllist" permission, and every other capability, meaning all three transcription
 * values, needs "transcription".
 */
using CYTEREN.Domain.Services.Capability.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Capability;

/// <summary>
/// The capabilities of the server's services, from the permissions the UCI login hands out.
/// </summary>
public class OneHubCapabilityService : IOneHubCapabilityService
{
    private IUciConnectionService? _uciConnectionService;

    public OneHubCapabilityService(IUciConnectionService? uciConnectionService = null)
    {
        _uciConnectionService = uciConnectionService;
    }

    /// <summary>
    /// When no service was injected, it is resolved through ValidateUtils.EnsureService on first
    /// use and then kept in the field.
    /// </summary>
    private IUciConnectionService UciConnectionService => _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);

    public bool HasServiceCapability(OneHubServiceCapability serviceCapability) => serviceCapability switch
    {
        OneHubServiceCapability.CallJournal => UciConnectionService.IsPermissionGranted("calllist"),
        _ => UciConnectionService.IsPermissionGranted("transcription")
    };
}
