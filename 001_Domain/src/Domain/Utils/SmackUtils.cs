using System;
using org.jivesoftware.smack;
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
}
