using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DravaTra.App.Companions;

/// <summary>Pure pieces of the cashier-phone handoff. They cover the https pair URL the station shows as a QR and the admin device-login link. They parse the heartbeat's pair list and the lookup card. They also make the station's decision from the server's per-device verdict. I/O-free.</summary>
public static class PhoneHandoffRules
{
    /// <summary>A receiving workspace id: 1..48 chars, a letter first, then letters, digits, '_' or '-'.</summary>
    public static readonly Regex WorkspaceIdRe = new("^[A-Za-z][A-Za-z0-9_-]{0,47}$", RegexOptions.CultureInvariant);
    // The app pair link: `garvora://pair?v=<n>#<payload>`.
    private static readonly Regex AppForm = new(@"^garvora://pair\?v=(\d+)#(.*)$", RegexOptions.Singleline | RegexOptions.CultureInvariant);
    /// <summary>
    /// Lowercase only. A host with capital letters fails, so HttpsOf returns null for it.
    /// </summary>
    private static readonly Regex DomainRe = new(@"^[a-z0-9.-]+$", RegexOptions.CultureInvariant);
    public const string AsDevice = "device", AsSelf = "self";
    public const string ApprovedDevice = "approved_device", ApprovedSelf = "approved_self", Skipped = "skipped", Failed = "failed";
    public const HandoffD2 D2 = HandoffD2.Device;

    /// <summary>The https web-client URL for an app pair link. `garvora://pair?v=<n>#is=<domain>/...&...` becomes `https://<domain>/pair#v=<n>&<payload>`. The payload segments are copied verbatim.</summary>
    public static string? HttpsOf(string appUrl)
    {
        var m = AppForm.Match(appUrl);
        if (!m.Success) return null;
        string? host = null;
        // When "is" appears more than once, the last one wins.
        foreach (var seg in m.Groups[2].Value.Split('&'))
        {
            int eq = seg.IndexOf('=');
            // eq > 0 skips segments that have no '=' or an empty key.
            if (eq > 0 && seg.Substring(0, eq) == "is")
                host = Uri.UnescapeDataString(seg.Substring(eq + 1).Replace('+', ' '));
        }
        // The is-host must be a bare [a-z0-9.-]+ name with a dot. A port, userinfo, query or fragment in it gives no https URL.
        string h = (host ?? "").Split('/')[0];
        if (!DomainRe.IsMatch(h) || !h.Contains('.')) return null;
        return "https://" + h + "/pair#v=" + m.Groups[1].Value + "&" + m.Groups[2].Value;
    }

    /// <summary>The QR content the station paints, and whether it is an https URL. An https url is used as is. Otherwise an https install URL pointing at a pair page is used, then the https form of the app link, then the app link itself.</summary>
    public static (string content, bool wp) QrToShow(string url, string? installUrl)
    {
        if (url.StartsWith("https://", StringComparison.Ordinal))
            return (url, true);
        // An install URL only qualifies when it is https and already carries a pair fragment.
        // Otherwise the app link is converted.
        if (installUrl is { } iu && iu.StartsWith("https://", StringComparison.Ordinal) && iu.Contains("/pair#v=", StringComparison.Ordinal))
            return (iu, true);
        string? https = HttpsOf(url);
        // wp is false only when the QR holds the raw garvora link.
        return https is null ? (url, false) : (https, true);
    }

    /// <summary>The admin link that pre-fills a device-login code: `{adminBase}/{locale}/device-login#c={CODE}`. An empty locale becomes en.</summary>
    public static string AdminDeviceLoginUrl(string adminBase, string locale, string userCode)
        => $"{adminBase.TrimEnd('/')}/{Uri.EscapeDataString(string.IsNullOrWhiteSpace(locale) ? "en" : locale)}/device-login#c={Uri.EscapeDataString(userCode)}";

    /// <summary>The code the operator reads off the station, as AAAA-BBBB. Any other length passes through unchanged.</summary>
    public static string FormatCode(string code)
        => code.Length == 8 ? code[..4] + "-" + code[4..] : code;

    /// <summary>The valid entries of a heartbeat reply's pair list. Entries without a pairId or state are skipped. Other fields fall back to null, empty or 0.</summary>
    public static IReadOnlyList<HandoffPair> ParsePairs(JsonObject? body)
    {
        // A missing, null or non-array pairs field gives an empty list, not an error.
        if (body?["pairs"] is not JsonArray a) return [];
        var @out = new List<HandoffPair>();
        foreach (var n in a)
        {
            if (n is not JsonObject p) continue;
            string? pairId = S(p, "pairId"); string? state = S(p, "state");
            // Empty strings count as absent here, since S maps them to null.
            if (state is null || pairId is null) continue;
            @out.Add(new HandoffPair(pairId,
                S(p, "app") ?? "",
                state, S(p, "name"),
                S(p, "confirmCode"), L(p, "expiresAt") ?? 0, L(p, "decideBy") ?? 0,
                S(p, "deviceId"), S(p, "wp"), DeviceLoginOf(p["deviceLogin"])));
        }
        return @out;
    }

    /// <summary>The device login of a pair entry. It is only present when both appId and platform are given.</summary>
    private static PairDeviceLogin? DeviceLoginOf(JsonNode? n)
    {
        // The same rule applies here: an empty appId or platform drops the whole device login.
        if (n is not JsonObject d || S(d, "appId") is not { } appId || S(d, "platform") is not { } platform) return null;
        return new PairDeviceLogin(S(d, "userCode"), appId, platform, Strings(d["as"]),
            L(d, "expiresAt") ?? 0, S(d, "outcome"), S(d, "reason"));
    }

    /// <summary>The card off a lookup reply. Missing or garbage fields get defaults.</summary>
    public static HandoffCard ParseCard(JsonObject o)
    {
        // A missing app object leaves AppId and Platform as "", which then fails Decide's match
        // against any login.
        var app = o["app"] as JsonObject ?? new JsonObject();
        var locs = new List<string>();
        if (o["locations"] is JsonArray la)
            foreach (var n in la)
                if (n is JsonObject lo && S(lo, "id") is { } id) locs.Add(id);
        return new HandoffCard
        {
            State = S(o, "state") ?? "pending",
            AppId = S(app, "appId") ?? "", Platform = S(app, "platform") ?? "",
            DeviceName = S(o, "deviceName") ?? "", As = Strings(o["as"]).Where(a => a is AsDevice or AsSelf).Distinct().ToList()!,
            SelfAllowed = o["selfAllowed"] is JsonValue sv && sv.TryGetValue<bool>(out bool sb) ? sb : true,
            SelfBlockedReason = S(o, "selfBlockedReason"), ServerDeviceAllowed = o["deviceAllowed"] is JsonValue dv && dv.TryGetValue<bool>(out bool db) ? db : null,
            Locations = locs, Country = S(o, "country"), TargetPage = S(o, "targetPage")
        };
    }

    /// <summary>The station's decision for a pair. Without a device login the pair is only confirmed, and offline or link sessions are skipped. A lookup error, or a card that is not pending or does not match the pair, fails or skips. Otherwise the D2 setting and the server's self/device verdict pick the action.</summary>
    public static HandoffDecision Decide(HandoffSession session, HandoffD2 d2, string? pairName, string stationLocationId, PairDeviceLogin? login, HandoffCard? card, string? lookupError)
    {
        // With no login there is nothing to approve, and the null outcome means nothing is
        // reported.
        if (login is null) return new(HandoffAction.ConfirmPairOnly, null);
        if (session is HandoffSession.Offline) return new(HandoffAction.ConfirmPairOnly, Skipped, "offline");
        // This is checked before the generic lookup error, so this server code leads to the admin
        // QR rather than to Failed.
        if (session is HandoffSession.Device or HandoffSession.Code || lookupError == "link_session_not_allowed") return new(HandoffAction.ShowAdminQr, Skipped, "link_session_not_allowed");
        // Example: the lookup error "network_error" gives the reason "lookup_network_error".
        if (!string.IsNullOrEmpty(lookupError)) return new(HandoffAction.ConfirmPairOnly, Failed, "lookup_" + lookupError);
        // A null card also lands here.
        if (card is not { State: "pending" })
            return new(HandoffAction.ConfirmPairOnly, Failed, "lookup_not_pending");
        // A null pair name matches only an empty device name, which is ParseCard's default.
        if (card.AppId != login.AppId || card.Platform != login.Platform || card.DeviceName != (pairName ?? ""))
            return new(HandoffAction.ConfirmPairOnly, Skipped, "card_mismatch");
        // Ask hands the choice to the cashier without consulting the server's verdict.
        if (d2 == HandoffD2.Ask) return new(HandoffAction.AskCashier, null);
        if (d2 == HandoffD2.Self)
        {
            if (!card.SelfOk) return new(HandoffAction.ShowAdminQr, Skipped, "self_not_allowed");
            return new(HandoffAction.ApproveSelf, ApprovedSelf);
        }
        // Device approval needs the station's own location among the card's locations, so an empty
        // list never approves.
        if (card.DeviceAllowed && card.Locations.Contains(stationLocationId)) return new(HandoffAction.ApproveDevice, ApprovedDevice);
        if (card.SelfOk) return new(HandoffAction.AskCashier, null, "device_not_allowed"); // the device pick is not allowed here, but the cashier may still approve for themself
        return new(HandoffAction.ShowAdminQr, Skipped, "device_not_allowed");
    }

    /// <summary>
    /// Empty strings and non-string values both yield null.
    /// </summary>
    internal static string? S(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue<string>(out string? s) && s.Length > 0 ? s : null;
    /// <summary>
    /// Integral numbers are read directly and fractional ones are truncated, e.g. 1700000000.9
    /// becomes 1700000000.
    /// </summary>
    internal static long? L(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue<long>(out long n) ? n : (o[k] is JsonValue v2 && v2.TryGetValue<double>(out double d) ? (long)d : null);
    /// <summary>
    /// Non-string items are dropped rather than failing the whole list.
    /// </summary>
    private static IReadOnlyList<string> Strings(JsonNode? n) => n is JsonArray a ? a.Select(x => x is JsonValue v && v.TryGetValue<string>(out string? s) ? s : null).OfType<string>().ToList() : [];
}
