using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

[ServiceContract(Namespace = "http://cyteren/winapp", Name = "TelephonyApi", SessionMode = SessionMode.Required)]
public interface ITelephonyApi
{
    /// <summary>
    /// Places a call to the number
    /// </summary>
    /// <returns>Id of the call request</returns>
    [OperationContract(IsOneWay = false)]
    string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource);

    /// <summary>
    /// Hangs up the call of the call participant
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void HangupCall(string callParticipantId);

    [OperationContract(IsOneWay = false)]
    string GetCountryCode();

    [OperationContract(IsOneWay = false)]
    string GetAreaCode();

    [OperationContract(IsOneWay = false)]
    int GetInternalNumberLength();
}
