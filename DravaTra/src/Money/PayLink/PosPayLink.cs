using System.Globalization;
using System.Text.RegularExpressions;

namespace DravaTra.Money.PayLink;

/// <summary>Rules of sending a payment link to a guest: when the command shows, what the form checks before a call, polling.</summary>
public static class PosPayLink
{
    /// <summary>How often a waiting link's status is asked.</summary>
    public static TimeSpan PollEvery { get; } = TimeSpan.FromSeconds(15);

    /// <summary>On when the location turned it on and its country is among the allowed (any when none listed).</summary>
    public static bool Visible(PayLinkSettings settings, string? country) =>
        settings.Enabled && (settings.Countries is not { Count: > 0 } list
            || list.Contains((country ?? "").Trim(), StringComparer.OrdinalIgnoreCase));

    /// <summary>E-mail and SMS need an address; a QR link does not.</summary>
    public static bool NeedsContact(string channel) => channel is "email" or "sms";

    /// <summary>The refusal code found before any call: "offline", "contact"; null when the send may go.</summary>
    public static string? LocalRefusal(bool online, string channel, string? contact)
    {
        if (!online) return "offline";
        if (!NeedsContact(channel)) return null;
        var c = (contact ?? "").Trim();
        return channel == "email" ? (EmailRx.IsMatch(c) ? null : "contact")
            : Debts.PhoneValid(c) ? null : "contact";
    }

    /// <summary>A new idempotency id for a link issue.</summary>
    public static string NewOpId() => "paylink-" + Guid.NewGuid().ToString("N");

    public static DateTimeOffset? ParseIso(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? at : null;

    private static readonly Regex EmailRx = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);
}

/// <summary>A location's pay-link setting: on/off and, optionally, the countries it is offered in.</summary>
public sealed record PayLinkSettings(bool Enabled, IReadOnlyList<string>? Countries = null);
