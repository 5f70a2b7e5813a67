/*
 * Conversions run both ways between the UCI Java client and the domain. Java-to-domain enum
 * conversions all go through FromJava, which maps by ordinal plus an optional offset.
 * Domain-to-Java enum conversions go through ToJava, which picks the Java constant whose position
 * equals the domain value's number. The other methods copy string and integer lists, an FMC phone
 * with its schedules, and image bytes into Java or WPF objects. Null input lists become empty
 * results.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using CYTEREN.Domain.Api.Calls;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Models.Uci.IQueue;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using TelephonyUserState = CYTEREN.Domain.Models.Events.TelephonyUserState;

namespace CYTEREN.Domain.Utils;

/// <summary>
/// Converts between the UCI client's Java values and the domain's own types. The domain enums that stand for a UCI
/// enum keep its order (some after a leading value of their own), so most conversions go by ordinal.
/// </summary>
public static class UciUtils
{
	/// <summary>
	/// Offset 1: Java ordinal 0 becomes UciCallState value 1 and ordinal 2 becomes 3, while a null
	/// state gives value 0.
	/// </summary>
	public static UciCallState ConvertCallState(CallState callState) => FromJava<UciCallState>(callState, 1);

	public static UciCallInfoState ConvertCallInfoState(CallInfoState callInfoState) => FromJava<UciCallInfoState>(callInfoState);

	public static UciForwardType ConvertForwardType(ForwardType forwardType) => FromJava<UciForwardType>(forwardType, 1);

	public static UciCcbsCallState ConvertCcbsCallState(CcbsCallState ccbsCallState) => FromJava<UciCcbsCallState>(ccbsCallState);

	public static UciFunctionKeyState ConvertFunctionKeyState(FunctionKeyState functionKeyState) => FromJava<UciFunctionKeyState>(functionKeyState);

	public static UciFunctionKeyType ConvertFunctionKeyType(FunctionKeyType functionKeyType) => FromJava<UciFunctionKeyType>(functionKeyType);

	public static UciFaxState ConvertFaxState(this FaxState faxState) => FromJava<UciFaxState>(faxState);

	public static UciQueueCallState ConvertQueueCallState(this QueueCallState queueCallState) => FromJava<UciQueueCallState>(queueCallState);

	public static TelephonyUserState ConvertTelephonyState(this de.cyteren.integration.uci.java.v30.values.TelephonyUserState telephonyUserState) =>
		FromJava<TelephonyUserState>(telephonyUserState);

	/// <summary>
	/// This goes by the constant's name, not its ordinal; a null state or any name not listed
	/// yields Unavailable.
	/// </summary>
	public static XmppPresenceState ConvertPresence(this ChatPresenceState chatPresenceState)
	{
		return chatPresenceState?.name() switch
		{
			"AVAILABLE" => XmppPresenceState.Available,
			"AWAY" => XmppPresenceState.Away,
			"DO_NOT_DISTURB" => XmppPresenceState.DoNotDisturb,
			_ => XmppPresenceState.Unavailable
		};
	}

	public static CallDirection ConvertDirection(UciCallDirection callDirection) => ToJava<CallDirection>(callDirection);

	public static CallResult ConvertCallResult(UciCallResult callResult) => ToJava<CallResult>(callResult);

	public static OrderDirection ConvertOrderDirection(this UciOrderDirection orderDirection) => ToJava<OrderDirection>(orderDirection);

	public static CallListEntryProperties ConvertOrderByProperty(UciCallListEntryProperties orderBy) => ToJava<CallListEntryProperties>(orderBy);

	public static VoicemailListEntryProperties ConvertOrderByProperty(this UciVoicemailListEntryProperties orderBy) => ToJava<VoicemailListEntryProperties>(orderBy);

	public static FaxListEntryProperties ConvertOrderByProperty(UciFaxListEntryProperties orderBy) => ToJava<FaxListEntryProperties>(orderBy);

	public static MonitorListEntryProperties ConvertOrderByProperty(UciMonitorListEntryProperties orderBy) => ToJava<MonitorListEntryProperties>(orderBy);

	public static FaxFolder ConvertFaxFolder(UciFaxFolder faxFolder) => ToJava<FaxFolder>(faxFolder);

	public static VoicemailFolder ConvertVoicemailFolder(this UciVoiceFolder voiceFolder) => ToJava<VoicemailFolder>(voiceFolder);

	public static RedirectSettingDestinationType ConvertUciRedirectSettingDestinationType(this UciRedirectSettingDestinationType destinationType) =>
		ToJava<RedirectSettingDestinationType>(destinationType);

	/// <summary>
	/// Distinct drops repeated input types, but CompleteData expands to four types, so
	/// [BY_JABBER_ID, CompleteData] yields BY_JABBER_ID, BY_ACCOUNT_ID, BY_JABBER_ID,
	/// BY_PHONE_NUMBER, BY_NAME. Types without a case add nothing.
	/// </summary>
	public static java.util.LinkedList ConvertUciUserDataSearchTypesToUserDataSearchTypes(UciUserDataSearchType[] searchTypes)
	{
		var javaList = new java.util.LinkedList();
		foreach (var searchType in searchTypes.Distinct())
		{
			switch (searchType)
			{
				case UciUserDataSearchType.BY_JABBER_ID:
					javaList.add(UserDataSearchType.BY_JABBER_ID);
					break;
				// OUT_DEVICE_NO becomes a search by phone number.
				case UciUserDataSearchType.OUT_DEVICE_NO:
					javaList.add(UserDataSearchType.BY_PHONE_NUMBER);
					break;
				case UciUserDataSearchType.CompleteData:
					javaList.add(UserDataSearchType.BY_ACCOUNT_ID);
					javaList.add(UserDataSearchType.BY_JABBER_ID);
					javaList.add(UserDataSearchType.BY_PHONE_NUMBER);
					javaList.add(UserDataSearchType.BY_NAME);
					break;
			}
		}

		return javaList;
	}

	/// <summary>
	/// A null list gives an empty Java list.
	/// </summary>
	public static java.util.LinkedList ConvertToJavaLinkedList(this List<string> values)
	{
		var javaList = new java.util.LinkedList();
		values?.ForEach(value => javaList.add(value));
		return javaList;
	}

	public static java.util.LinkedList ConvertToJavaIntegerList(List<int> values)
	{
		var javaList = new java.util.LinkedList();
		// Each int is boxed as java.lang.Integer so that the Java list holds objects.
		values?.ForEach(value => javaList.add(java.lang.Integer.valueOf(value)));
		return javaList;
	}

	public static List<string> ConvertToStringList(this java.util.List javaList)
	{
		var values = new List<string>();
		// A null list makes the bound zero, so the loop never runs and the result is empty.
		for (var i = 0; i < (javaList?.size() ?? 0); i++)
		{
			// Null elements stay null; any other element becomes its string form.
			values.Add(javaList.get(i)?.ToString());
		}

		return values;
	}

	public static List<int> ConvertToIntList(this java.util.List javaList)
	{
		var values = new List<int>();
		for (var i = 0; i < (javaList?.size() ?? 0); i++)
		{
			// Each element is read through java.lang.Number.intValue, so any numeric Java type
			// works and wider ones are narrowed; a non-numeric element throws
			// InvalidCastException.
			values.Add(((java.lang.Number)javaList.get(i)).intValue());
		}

		return values;
	}

	/// <summary>
	/// The scalar fields are copied one to one, and the schedules are built anew as a Java list of
	/// FmcScheduleEntry; an empty schedule collection gives an empty list.
	/// </summary>
	public static FmcPhone ConvertFmcPhone(UciFmcPhone uciFmcPhone)
	{
		var fmcPhone = new FmcPhone();
		fmcPhone.setFmcId(uciFmcPhone.FmcId);
		fmcPhone.setTelephoneId(uciFmcPhone.TelephoneId);
		fmcPhone.setNumber(uciFmcPhone.Number);
		fmcPhone.setDelay(uciFmcPhone.Delay);
		fmcPhone.setConfirm(uciFmcPhone.ConfirmByDtmf);
		fmcPhone.setActive(uciFmcPhone.Active);
		var schedules = new java.util.LinkedList();
		foreach (var schedule in uciFmcPhone.Schedules)
		{
			var entry = new FmcScheduleEntry();
			entry.setMonday(schedule.Monday);
			entry.setTuesday(schedule.Tuesday);
			entry.setWednesday(schedule.Wednesday);
			entry.setThursday(schedule.Thursday);
			entry.setFriday(schedule.Friday);
			entry.setSaturday(schedule.Saturday);
			entry.setSunday(schedule.Sunday);
			entry.setTimeBegin(schedule.TimeBegin);
			entry.setTimeEnd(schedule.TimeEnd);
			schedules.add(entry);
		}

		fmcPhone.setSchedules(schedules);
		return fmcPhone;
	}

	public static BitmapImage ConvertJavaImageToImageSource(byte[] javaImage)
	{
		// When there are no bytes, null is returned instead of an empty bitmap.
		if (javaImage is null || javaImage.Length == 0)
		{
			return null;
		}

		var image = new BitmapImage();
		image.BeginInit();
		// OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs the
		// MemoryStream afterwards.
		image.CacheOption = BitmapCacheOption.OnLoad;
		image.StreamSource = new MemoryStream(javaImage);
		image.EndInit();
		// Freezing makes the bitmap read-only, which lets threads other than the one that created
		// it use it.
		image.Freeze();
		return image;
	}

	private static T FromJava<T>(java.lang.Enum javaValue, int offset = 0) where T : struct, Enum
	{
		// Enum.ToObject does not check the number, so a domain enum must keep the Java order and
		// count for the result to be a named member.
		return javaValue is null ? default : (T)Enum.ToObject(typeof(T), javaValue.ordinal() + offset);
	}

	private static T ToJava<T>(Enum value) where T : java.lang.Enum
	{
		// Only public static fields typed as T are kept, which leaves the Java constants. The
		// domain value's number is the index into them, so domain value 2 selects the third
		// constant, and a value past the last constant makes ElementAt throw
		// ArgumentOutOfRangeException.
		return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
		                .Where(field => field.FieldType == typeof(T))
		                .Select(field => (T)field.GetValue(null))
		                .ElementAt(Convert.ToInt32(value));
	}
}
