/*
 * Formats durations as zero-padded "HH:MM:SS" strings from a seconds count, a TimeSpan or separate
 * parts, and every path ends in the same three-part overload.
 */
using System;

class TimeUtils
{
    private const string HOURS_FORMAT = "{0:00}:{1:00}:{2:00}";

    private const int MINUTE = 60;
    private const int HOUR = 3600;

    public static string ToHoursFormat(int seconds)
    {
        // Example: 3725 seconds gives 1 hour, then 125 leaves 2 minutes and 5 seconds, so the
        // result is "01:02:05"; hours never wrap, so 90000 gives "25:00:00".
        int hours = seconds / HOUR;
        seconds %= HOUR;
        int minutes = seconds / MINUTE;
        seconds %= MINUTE;

        return ToHoursFormat(hours, minutes, seconds);
    }

    /// <summary>
    /// Time span cannot beyond 24 hours
    /// </summary>
    public static string ToHoursFormat(TimeSpan ts)
    {
        // Hours is only the hours component, so days are dropped, and negative components are
        // clamped to 0.
        int hours = ts.Hours > 0 ? ts.Hours : 0;
        int minutes = ts.Minutes > 0 ? ts.Minutes : 0;
        int seconds = ts.Seconds > 0 ? ts.Seconds : 0;

        return ToHoursFormat(hours, minutes, seconds);
    }

    public static string ToHoursFormat(int hours, int minutes, int seconds)
    {
        // Pads each part to at least two digits; values above 99 print in full.
        return string.Format(HOURS_FORMAT, hours, minutes, seconds);
    }

}
