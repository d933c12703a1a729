using System.Globalization;
using Garvora.Core.Support;

namespace DravaTra.Card;

/// <summary>The card charge wording from the register's text table, English when a key is missing. Placeholders are filled here.</summary>
public static class CardChargeTexts
{
    /// <summary>Put before a technical reason line ("Reason: …").</summary>
    public static string ReasonPrefix(PosText t) => t["CardChargeReasonPrefix", "Reason: "];

    /// <summary>An approval arrived when no sale was waiting for it (a repeat of an earlier charge).</summary>
    public static string Reused(PosText t) => t["CardChargeReused", "The terminal repeated an earlier approval; nothing new was charged"];

    public static string ReaderTipUnrecorded(PosText t) => t["CardChargeReaderTipUnrecorded", "The tip entered on the card reader was not recorded — add it by hand"];

    internal static string Get(PosText t, string key, string english, params (string Name, string Value)[] values)
    {
        var s = t["CardCharge" + key, english];
        foreach (var (name, value) in values) s = s.Replace("{" + name + "}", value, StringComparison.Ordinal);
        return s;
    }

    internal static string Money(long minor, string currency) =>
        (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture) + (currency.Length > 0 ? " " + currency : "");
}
