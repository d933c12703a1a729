using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Bridge;

/// <summary>
/// The bridge installer's rules: where the CDN manifest lives and how it reads, the download check,
/// the install folder and the silent installer's arguments, and the account replies about bridges.
/// </summary>
public static class BridgeSetup
{
    /// <summary>The manifest of the current Windows installer: <c>{cdnBase}/bridge/latest.json</c>.</summary>
    public static string ManifestUrl(string cdnBase) => cdnBase.TrimEnd('/') + "/bridge/latest.json";

    /// <summary>
    /// Reads <c>{"version","url","sha256","size"}</c>; a relative URL is under <c>{cdnBase}/bridge/</c>.
    /// Null when a field is missing, the hash is not 64 hex digits, the size is not positive or the
    /// URL is neither https nor on the CDN.
    /// </summary>
    public static BridgeRelease? ParseRelease(string json, string cdnBase)
    {
        JsonObject? o;
        try { o = JsonNode.Parse(json) as JsonObject; }
        catch (JsonException) { return null; }
        if (o is null || Str(o, "version") is not { } version || Str(o, "url") is not { } url || Str(o, "sha256") is not { } sha
            || sha.Length != 64 || !sha.All(Uri.IsHexDigit)) return null;
        var size = o["size"] is JsonValue v && v.TryGetValue<long>(out var n) ? n : 0;
        var cdn = cdnBase.TrimEnd('/');
        if (!Uri.TryCreate(url, UriKind.Absolute, out var abs)) url = cdn + "/bridge/" + url.TrimStart('/');
        else if (abs.Scheme != Uri.UriSchemeHttps && !url.StartsWith(cdn + "/", StringComparison.OrdinalIgnoreCase)) return null;
        return size > 0 ? new BridgeRelease(version, url, sha.ToLowerInvariant(), size) : null;
    }

    /// <summary>The installer URL with the hash as a query, so a stale edge copy is skipped on the second try.</summary>
    public static string CacheBustUrl(BridgeRelease release) =>
        release.InstallerUrl + (release.InstallerUrl.Contains('?') ? "&" : "?") + "h=" + release.Sha256[..16];

    public static BridgeVerify Verify(byte[] bytes, BridgeRelease release) =>
        bytes.LongLength != release.Size ? BridgeVerify.SizeMismatch
        : !string.Equals(Convert.ToHexStringLower(SHA256.HashData(bytes)), release.Sha256, StringComparison.Ordinal) ? BridgeVerify.HashMismatch
        : BridgeVerify.Ok;

    /// <summary>The per-user install folder under the local app data.</summary>
    public static string DefaultInstallDir(string localAppData) => Path.Combine(localAppData, "Programs", "Garvora Bridge");

    /// <summary>The silent installer's arguments: no windows, no restart, the folder, the brand and the language.</summary>
    public static IReadOnlyList<string> InstallerArgs(string brandDomain, string locale, string dir) =>
    [
        "/VERYSILENT", "/SUPPRESSMSGBOXES", "/NORESTART", "/DIR=" + dir, "/BRAND=" + brandDomain, "/LANG=" + locale,
    ];

    /// <summary>The pair code of a <c>POST /bridge/pair-code</c> reply; null when it carries none.</summary>
    public static string? PairCode(JsonNode? reply) => reply is JsonObject o ? Str(o, "code") : null;

    /// <summary>The bridges of a <c>GET /bridge/account</c> reply (an array, or <c>{"bridges":[…]}</c>); entries without an id are skipped.</summary>
    public static IReadOnlyList<BridgeAccountEntry> AccountBridges(JsonNode? reply)
    {
        var list = reply as JsonArray ?? (reply as JsonObject)?["bridges"] as JsonArray;
        return list is null ? [] : list.OfType<JsonObject>().Where(b => Str(b, "id") is not null)
            .Select(b => new BridgeAccountEntry(Str(b, "id")!, Str(b, "name"), Str(b, "deviceName"), Str(b, "locationId"),
                b["online"] is JsonValue on && on.TryGetValue<bool>(out var online) && online))
            .ToList();
    }

    private static string? Str(JsonObject o, string name) =>
        o[name] is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
