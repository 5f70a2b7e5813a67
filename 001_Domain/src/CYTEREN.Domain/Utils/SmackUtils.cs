/*
 * Prepares the Smack XMPP library once per process and converts presence states to Smack's
 * presence type and mode. The static constructor installs the StAX pull parser factory and
 * initializes Smack on first use of the class; Initialize only forces that first use and logs the
 * library version once.
 */
using System;
using CYTEREN.Domain.Models.Events;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.xml;
using org.jivesoftware.smack.xml.stax;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Utils;

public static class SmackUtils
{
	private static readonly NLog.Logger Logger;

	private static bool _loggedVersion;

	static SmackUtils()
	{
		Logger = NLogConfigurator.GetLogger4CurrentClass();
		_loggedVersion = false;
		EnsureSmackInitialized();
	}

	private static void EnsureSmackInitialized()
	{
		Logger.Debug("");
		try
		{
			// The parser factory is set before Smack initializes; failures are only logged here.
			SmackXmlParser.setXmlPullParserFactory(new StaxXmlPullParserFactory());
			Smack.ensureInitialized();
		}
		catch (Exception ex)
		{
			Logger.Error(ex);
		}
	}

	public static void Initialize()
	{
		try
		{
			if (!_loggedVersion)
			{
				_loggedVersion = true;
				Logger.Info("Smack " + Smack.getVersion() + " initialized.");
			}
		}
		catch (Exception exception)
		{
			Logger.Error(exception, "Smack is not intialized, UCI / XMPP Login will not work.");
		}
	}

	/// <summary>The presence type and mode that tell the state; unavailable leaves the mode as it is.</summary>
	public static void ConvertPresence(this XmppPresenceState presenceState, ref Presence.Type type, ref Presence.Mode mode)
	{
		// Every state except Unavailable gives the available type; away and do not disturb differ
		// only in the mode.
		type = presenceState == XmppPresenceState.Unavailable ? Presence.Type.unavailable : Presence.Type.available;
		mode = presenceState switch
		{
			XmppPresenceState.FreeForChat => Presence.Mode.chat,
			XmppPresenceState.Available => Presence.Mode.available,
			XmppPresenceState.Away => Presence.Mode.away,
			XmppPresenceState.ExtendedAway => Presence.Mode.xa,
			XmppPresenceState.DoNotDisturb => Presence.Mode.dnd,
			_ => mode
		};
	}
}
