using System.Globalization;

namespace Garvora.UI.Input;

/// <summary>Reading a typed birth date and counting full years of age.</summary>
public static class AgeCheckRules
{
    private static readonly string[] Formats =
        ["d.M.yyyy", "d/M/yyyy", "d-M-yyyy", "yyyy-M-d", "ddMMyyyy", "d.M.yy", "d/M/yy", "ddMMyy"];

    /// <summary>
    /// The birth date in <paramref name="text"/> (day first: 31.12.1990, 31/12/90, 31121990, or
    /// ISO 1990-12-31); null when it is not a date, lies after <paramref name="today"/> or more than
    /// 120 years before it. A two-digit year is taken in the last hundred years.
    /// </summary>
    public static DateOnly? ParseBirthDate(string text, DateOnly today)
    {
        var s = text.Trim();
        foreach (var format in Formats)
        {
            if (!DateOnly.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) continue;
            if (format.EndsWith("yy", StringComparison.Ordinal) && !format.EndsWith("yyyy", StringComparison.Ordinal))
            {
                // TryParseExact puts two-digit years in 1930-2029; a birth date is never in the future.
                var year = today.Year / 100 * 100 + date.Year % 100;
                if (year > today.Year) year -= 100;
                if (!DateOnly.TryParseExact($"{date.Day:00}.{date.Month:00}.{year:0000}", "dd.MM.yyyy", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out date)) return null;
            }
            return date > today || date < today.AddYears(-120) ? null : date;
        }
        return null;
    }

    /// <summary>Full years from <paramref name="birth"/> to <paramref name="today"/>; a 29 February birthday counts on 1 March in common years.</summary>
    public static int FullYears(DateOnly birth, DateOnly today)
    {
        var years = today.Year - birth.Year;
        if (today < birth.AddYears(years)) years--;
        return years;
    }
}
