/*
 * Maps the telephony state and XMPP presence from the IM provider onto the application's own
 * availability values, one extension method each; states without a listed case become Unavailable.
 */
using SolvaRia.IMProvider.Models;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Utils;

public static class ImProviderUtils
{
	public static TelephonyAvailability Convert(this TelephonyUserState telephonyUserState)
	{
		// Ringing still counts as available, while an active call and a queue pause both count as
		// busy.
		return telephonyUserState switch
		{
			TelephonyUserState.Available => TelephonyAvailability.Available, 
			TelephonyUserState.Ringing => TelephonyAvailability.Available, 
			TelephonyUserState.Active => TelephonyAvailability.Busy, 
			TelephonyUserState.QueuePause => TelephonyAvailability.Busy, 
			TelephonyUserState.Unavailable => TelephonyAvailability.Unavailable, 
			_ => TelephonyAvailability.Unavailable, 
		};
	}

	public static ChatAvailability Convert(this XmppPresenceState xmppPresenceState)
	{
		// Free for chat folds into Available and extended away into Away.
		return xmppPresenceState switch
		{
			XmppPresenceState.Available => ChatAvailability.Available, 
			XmppPresenceState.FreeForChat => ChatAvailability.Available, 
			XmppPresenceState.Away => ChatAvailability.Away, 
			XmppPresenceState.ExtendedAway => ChatAvailability.Away, 
			XmppPresenceState.DoNotDisturb => ChatAvailability.DoNotDisturb, 
			XmppPresenceState.Unavailable => ChatAvailability.Unavailable, 
			_ => ChatAvailability.Unavailable, 
		};
	}
}
