using System.Globalization;

namespace DravaTra.Service.WebLinks;

/// <summary>
/// The rules of a location's web links: only https, no credentials in the address, and the host must be one of the
/// allowed domains or under one (<c>shop.example.com</c> under <c>example.com</c>). No allowed domain allows nothing.
/// </summary>
public static class PosWebLinks
{
    /// <summary>At most this many links per location.</summary>
    public const int MaxLinks = 20;

    private static readonly IdnMapping Idn = new();

    public static string NewId() => PosPaths.NewItemId();

    /// <summary>Why the address is refused against the allowed domains; null when it may be opened.</summary>
    public static PosLinkReject? Reject(string url, IReadOnlyList<string> domains)
    {
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var u) || u.Host.Length == 0) return PosLinkReject.Invalid;
        if (u.Scheme != Uri.UriSchemeHttps) return PosLinkReject.NotHttps;
        if (u.UserInfo.Length > 0) return PosLinkReject.Credentials;
        var host = u.IdnHost.TrimEnd('.').ToLowerInvariant();
        return domains.Any(d => host == d || host.EndsWith("." + d, StringComparison.Ordinal)) ? null : PosLinkReject.DomainNotAllowed;
    }

    public static bool IsAllowed(string url, IReadOnlyList<string> domains) => Reject(url, domains) is null;

    /// <summary>
    /// The domains typed one per line (commas, semicolons and spaces also part them): lowercased, in ASCII form, without
    /// a scheme, <c>*.</c>, path or port, each once. What is not a host name is returned apart, as typed.
    /// </summary>
    public static (IReadOnlyList<string> Domains, IReadOnlyList<string> Bad) ParseDomainsInput(string text)
    {
        var good = new List<string>();
        var bad = new List<string>();
        foreach (var raw in text.Split(['\n', '\r', ',', ';', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries))
        {
            if (Domain(raw) is { } d) { if (!good.Contains(d)) good.Add(d); }
            else bad.Add(raw);
        }
        return (good, bad);
    }

    private static string? Domain(string raw)
    {
        var s = raw.Trim().ToLowerInvariant();
        var scheme = s.IndexOf("://", StringComparison.Ordinal);
        if (scheme >= 0) s = s[(scheme + 3)..];
        if (s.StartsWith("*.", StringComparison.Ordinal)) s = s[2..];
        s = s.Split('/', '?', '#')[0].Split(':')[0].TrimEnd('.');
        if (s.Contains('@')) return null;
        try { s = Idn.GetAscii(s); }
        catch (ArgumentException) { return null; }
        var labels = s.Split('.');
        return labels.Length >= 2 && s.Length <= 253 && labels.All(Label) && !labels[^1].All(char.IsAsciiDigit) ? s : null;
    }

    private static bool Label(string l) =>
        l.Length is > 0 and <= 63 && l[0] != '-' && l[^1] != '-' && l.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');
}
