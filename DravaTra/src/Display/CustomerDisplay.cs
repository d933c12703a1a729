using System.Globalization;
using System.Text.RegularExpressions;

namespace DravaTra.Display;

/// <summary>
/// The customer display's plain lines as the till sends them (<c>name × qty  amount</c>, the total last) and the
/// ticket they describe.
/// </summary>
public static class CustomerDisplay
{
    /// <summary>The words of a test receipt: the total, the service fee, the tip and the discount (<c>{label}</c>, <c>{percent}</c>).</summary>
    public sealed record Labels(string Total, string Service, string Tip, string DiscountTemplate);

    private static readonly Regex Number = new(@"\d[\d\s\u00A0\u202F]*(?:[.,]\d+)?", RegexOptions.CultureInvariant);

    /// <summary>
    /// The ticket the lines describe: the last line is the total; a line with a negative amount is a discount, a line
    /// with <c>×</c> an item, any other a fee. Null without lines.
    /// </summary>
    public static CustomerScreenTicket? TicketOf(IReadOnlyList<string> lines)
    {
        if (lines.Count == 0) return null;
        var items = new List<CustomerScreenRow>();
        var savings = new List<CustomerScreenTicket.Line>();
        var fees = new List<CustomerScreenTicket.Line>();
        foreach (var line in lines.Take(lines.Count - 1))
        {
            var (left, amount) = Split(line);
            if (amount.StartsWith('−') || amount.StartsWith('-')) savings.Add(new(left, amount));
            else if (left.LastIndexOf(" × ", StringComparison.Ordinal) is var x and > 0)
            {
                var qty = left[(x + 3)..].Trim();
                items.Add(new CustomerScreenRow(qty is "1" or "" ? "" : qty + " × ", left[..x].Trim(), amount));
            }
            else if (amount.Length > 0) fees.Add(new(left, amount));
            else items.Add(new CustomerScreenRow("", left, ""));
        }
        var (label, total) = Split(lines[^1]);
        return new CustomerScreenTicket(items, savings, fees, [], new CustomerScreenTicket.Line(label, total)) { Saved = Saved(savings) };
    }

    /// <summary>A line's label and amount: split at its last double space, else where the first number begins.</summary>
    private static (string Label, string Amount) Split(string line)
    {
        var gap = line.LastIndexOf("  ", StringComparison.Ordinal);
        if (gap > 0) return (line[..gap].Trim(), line[gap..].Trim());
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var at = Array.FindIndex(words, w => w.Any(char.IsDigit));
        return at <= 0 ? (line.Trim(), "") : (string.Join(' ', words[..at]), string.Join(' ', words[at..]));
    }

    /// <summary>The discounts' sum, written like the first of them without its sign.</summary>
    private static string Saved(IReadOnlyList<CustomerScreenTicket.Line> savings)
    {
        if (savings.Count == 0) return "";
        var first = savings[0].Amount.TrimStart('−', '-').Trim();
        if (savings.Count == 1) return first;
        var sum = savings.Sum(s => Value(s.Amount) ?? 0);
        var match = Number.Match(first);
        if (!match.Success) return first;
        var comma = match.Value.Contains(',');
        var decimals = match.Value.IndexOfAny(['.', ',']) is var d and >= 0 ? match.Value.Length - d - 1 : 0;
        var text = sum.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        return first[..match.Index] + (comma ? text.Replace('.', ',') : text) + first[(match.Index + match.Length)..];
    }

    private static double? Value(string amount)
    {
        var match = Number.Match(amount);
        if (!match.Success) return null;
        var digits = new string([.. match.Value.Where(c => char.IsDigit(c) || c is '.' or ',')]).Replace(',', '.');
        return double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
    }
}
