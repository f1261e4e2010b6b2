using System;

/// <summary>
/// Dates as Unix seconds, UTC.
/// </summary>
public static class DateUtil
{
	public static DateTime ConvertToDateTime(int seconds)
	{
		return DateTime.UnixEpoch.AddSeconds(seconds);
	}

	public static int ConvertToInt32(DateTime date)
	{
		return (int)(date - DateTime.UnixEpoch).TotalSeconds;
	}
}
