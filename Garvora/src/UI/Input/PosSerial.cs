using Garvora.Orders.Taking;

namespace Garvora.UI.Input;

/// <summary>The check of a typed serial number: ok with the normalised value, or the reason it was refused.</summary>
public sealed record SerialCheck(bool Ok, string? Value, string? Reason);

/// <summary>Serial number and IMEI rules of the ticket.</summary>
public static class PosSerial
{
    /// <summary>Longest free serial number.</summary>
    public const int MaxLength = 64;

    /// <summary>A line a serial can be captured for: a sold item line, not a companion.</summary>
    public static bool IsActive(TicketLine line) => !line.IsCompanion && line.Quantity > 0;

    /// <summary>
    /// Checks and normalises a number for a tracking <paramref name="kind"/>. An IMEI drops spaces,
    /// dashes and slashes and must be 15 digits with a valid Luhn check digit; any other number is
    /// trimmed and upper-cased. Reasons: <c>empty</c>, <c>tooLong</c>, <c>imeiFormat</c>,
    /// <c>imeiChecksum</c>.
    /// </summary>
    public static SerialCheck Check(string raw, string? kind)
    {
        var text = raw.Trim();
        if (text.Length == 0) return new(false, null, "empty");
        if (!string.Equals(kind, "imei", StringComparison.OrdinalIgnoreCase))
            return text.Length > MaxLength ? new(false, null, "tooLong") : new(true, text.ToUpperInvariant(), null);
        var digits = new string(text.Where(c => c is not (' ' or '-' or '/')).ToArray());
        if (digits.Length != 15 || !digits.All(char.IsAsciiDigit)) return new(false, null, "imeiFormat");
        return Luhn(digits) ? new(true, digits, null) : new(false, null, "imeiChecksum");
    }

    private static bool Luhn(string digits)
    {
        var sum = 0;
        for (var i = 0; i < digits.Length; i++)
        {
            var d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) d = d * 2 > 9 ? d * 2 - 9 : d * 2;
            sum += d;
        }
        return sum % 10 == 0;
    }
}
