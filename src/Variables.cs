using System;
using UnityEngine;

// The launcher's placeholders in configured addresses (%baseUrl%: the launcher's base address from
// the local settings) and Unix time conversions of the login service's dates.
public static class Variables
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static string ReplaceUrlVariables(string url)
	{
		Launcher launcher = UnityEngine.Object.FindObjectOfType<Launcher>();
		return url.Replace("%baseUrl%", launcher != null && launcher.baseUrl != null ? launcher.baseUrl.TrimEnd('/') : string.Empty);
	}

	public static DateTime UnixTimeStampToDateTime(string timestamp)
	{
		double seconds;
		if (!double.TryParse(timestamp, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
			return DateTime.Now;
		// A value too large for seconds (past the year 5000) is in milliseconds.
		if (seconds > 1e11)
			seconds /= 1000.0;
		return Epoch.AddSeconds(seconds).ToLocalTime();
	}

	public static double DateTimeToUnixTimestamp(DateTime dateTime)
	{
		return (dateTime.ToUniversalTime() - Epoch).TotalSeconds;
	}
}
