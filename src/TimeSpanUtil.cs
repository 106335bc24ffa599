/*
 * Extension methods that build TimeSpans from whole seconds and format them as countdown text,
 * folding any days into the hour count.
 */
using System;

public static class TimeSpanUtil
{
    public static TimeSpan AsTimeSpanFromSeconds(this int value)
    {
        return TimeSpan.FromSeconds(value);
    }
    
    public static TimeSpan AsTimeSpanFromSeconds(this float value)
    {
        // The cast truncates toward zero, so 59.9 becomes 59 seconds.
        int valueAsInt = (int) value;
        return valueAsInt.AsTimeSpanFromSeconds();
    }

    public static string GetFormattedTime(this TimeSpan timespan)
    {
        int hoursLeft = timespan.Hours;
        if (timespan.Days > 0)
        {
            hoursLeft += timespan.Days * 24;
        }

        // One day, 2 hours, 3 minutes and 4 seconds prints as 26:03:04.
        return $"{hoursLeft:D2}:{timespan.Minutes:D2}:{timespan.Seconds:D2}";
    }

    public static string GetLetterFormattedTime(this TimeSpan timespan)
    {
        int hoursLeft = timespan.Hours;
        int minutesLeft = timespan.Minutes;
        if (timespan.Days > 0)
        {
            hoursLeft += timespan.Days * 24;
        }

        // Under a minute gives seconds only, so 7 s prints as 07s; under an hour gives minutes and
        // seconds; otherwise seconds are dropped and 90 minutes prints as 01h 30m.
        if (hoursLeft <= 0 && minutesLeft <= 0)
        {
            return $"{timespan.Seconds:D2}s";
        }
        else if (hoursLeft <= 0 && minutesLeft > 0)
        {
            return $"{timespan.Minutes:D2}m  {timespan.Seconds:D2}s";
        }
        else
        {
            return $"{hoursLeft:D2}h {timespan.Minutes:D2}m";
        }
    }
    
    public static string GetHourFormattedTime(this TimeSpan timespan)
    {
        int hoursLeft = timespan.Hours;
        if (timespan.Days > 0)
        {
            hoursLeft += timespan.Days * 24;
        }

        // D1 adds no padding, so zero hours prints as 0h with a trailing space.
        return $"{hoursLeft:D1}h ";
    }
}
