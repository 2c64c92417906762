/*
 * Parses two date-time strings and returns whichever is earlier, as the caller's original string
 * with any quotes still in it.
 */
using System;

public static class myIso8601Utils
{
    public static string GetEarlierIso8601(string iso1, string iso2)
    {
        DateTime time1 = ParseIso8601OrThrow(iso1, nameof(iso1));
        DateTime time2 = ParseIso8601OrThrow(iso2, nameof(iso2));

        // When both times are equal, iso1 is returned.
        return time1 <= time2 ? iso1 : iso2;
    }

    private static DateTime ParseIso8601OrThrow(string isoString, string paramName)
    {
        // Remove quotes if present
        isoString = isoString.Trim().Trim('"');

        // Text without an offset is read as UTC, and an offset is applied, so 10:00+02:00 counts
        // as 08:00 UTC and comes before 09:00Z.
        if (!DateTime.TryParse(
                isoString,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                out DateTime result))
        {
            throw new FormatException($"Invalid ISO 8601 format in {paramName}: '{isoString}'");
        }

        return result;
    }
}
