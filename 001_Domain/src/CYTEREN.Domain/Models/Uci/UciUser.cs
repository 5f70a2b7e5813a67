/*
 * Combines a user's static data with a live state object and forwards the data properties
 * read-only; the agent variant adds queue agent information.
 */
namespace CYTEREN.Domain.Models.Uci;

using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Models.Uci.IQueue;
using CYTEREN.Domain.Models.Uci.UserState;

public class UciUser
{
    private readonly UciUserData _uciUserData;

    public UciUser(UciUserData uciUserData, UciUserState uciUserState)
    {
        _uciUserData = uciUserData;
        UciUserState = uciUserState;
    }

    public UciUserState UciUserState { get; }
    public int AccountId => _uciUserData.AccountId;
    public string JabberId => _uciUserData.JabberId;
    public string Name => _uciUserData.Name;
    public string Email => _uciUserData.Email;
    public string InternalPhoneNumber => _uciUserData.PhoneNumber;
    public List<UciPhoneNumber> PhoneNumbers => _uciUserData.PhoneNumbers;
    public List<UciPhoneNumber> FaxNumbers => _uciUserData.FaxNumbers;
    public List<string> EmailAddresses => _uciUserData.EmailAddresses;
}

public class UciUserAgent : UciUser
{
    /// <summary>
    /// The queue agent's state is passed up as the user state, so UciUserState and
    /// UciQueueAgent.UciQueueAgentState refer to the same object.
    /// </summary>
    public UciUserAgent(UciQueueAgent uciQueueAgent, UciUserData uciUserData) : base(uciUserData, uciQueueAgent.UciQueueAgentState)
    {
        UciQueueAgent = uciQueueAgent;
    }

    public UciQueueAgent UciQueueAgent { get; }
}
