namespace CYTEREN.Domain.Utils;

/// <summary>
/// Converts between UCI timestamps (milliseconds since 1970, UTC) and the times the lists show, which are the
/// times of day at the PBX (its time zone is set at login).
/// </summary>
public static class TimeUtils
{
	/// <summary>
	/// Until a server zone is set, the local zone of this machine is used.
	/// </summary>
	private static TimeZoneInfo _serverTimeZone = TimeZoneInfo.Local;

	public static void SetServerTimezoneByIanaId(string ianaId)
	{
		// An id the system does not know throws and keeps the previous zone.
		_serverTimeZone = TimeZoneInfo.FindSystemTimeZoneById(ianaId);
	}

	public static DateTime ConvertUciTimestampWithAdjustment(this long uciTimestamp)
	{
		return TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeMilliseconds(uciTimestamp).UtcDateTime, _serverTimeZone);
	}

	public static long ConvertUciTimestampWithAdjustment(this DateTime serverTime)
	{
		// Kind is set to Unspecified because ConvertTimeToUtc throws for a Local or Utc time
		// paired with another zone. With a UTC+1 server zone, 10:00 gives 09:00 UTC.
		var utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified), _serverTimeZone);
		return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
	}

	/// <summary>
	/// Uses this machine's zone, not the server zone.
	/// </summary>
	public static DateTime JavaTimeStampToLocalDateTime(long javaTimeStamp)
	{
		return DateTimeOffset.FromUnixTimeMilliseconds(javaTimeStamp).LocalDateTime;
	}

	public static long ToJavaTimeStamp(DateTime dateTime)
	{
		// A time of Unspecified kind is taken as local time here.
		return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
	}
}
