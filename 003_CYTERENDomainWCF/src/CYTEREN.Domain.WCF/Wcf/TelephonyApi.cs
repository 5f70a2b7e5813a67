/*
 * Telephony part of the WCF API. Country and area codes come back as fixed strings, and the
 * internal number length is a fixed 3. Placing and hanging up calls are left to subclasses.
 */
using CoreWCF;
using NLog;
using CYTEREN.Domain.WCF.Wcf.Interfaces;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;

namespace CYTEREN.Domain.WCF.Wcf;

public abstract class TelephonyApi : ITelephonyApi
{
    #region Implementing ITelephonyApi
    public string GetCountryCode()
    {
        return "49";
    }

    public string GetAreaCode()
    {
        return "721";
    }

    public int GetInternalNumberLength()
    {
        return 3;
    }

    public abstract string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource);
    public abstract void HangupCall(string callParticipantId);
    #endregion
}
