/*
 * Shared contract for a host/operator remote-session protocol. It holds numeric limits and
 * millisecond timings, the closed string vocabularies (message kinds and which role may send each,
 * command ops and their classes, outcomes and reasons, channel, pause and end states, socket
 * errors), and anchored regexes for identifiers. It also holds a few pure helpers. Validators
 * check incoming strings against these lists through `Rs.In`, and `RsBytes` supplies strict
 * base64, SHA-256 hex, and raw deflate/inflate with an output cap. All members are static and
 * read-only, so no state is shared beyond these fixed tables.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Garvora.RemoteSession.Contract;

/// <summary>
/// Static contract table: byte, count and rate limits first, then timings, vocabularies, identifier
/// patterns and small pure helpers.
/// </summary>
public static class Rs
{
    public const int ProtocolV2 = 2;
    /// <summary>
    /// Version 2 is the only version that may carry the entries in `KindsV2Only` and
    /// `CmdOutcomesV2Only`; version 1 peers get the remaining subset.
    /// </summary>
    public static readonly IReadOnlyList<int> ProtocolVersions = [1, 2];
    public const int FrameMaxBytes = 32768;
    public const int RsFrameMaxBytes = 30720;
    public const int ChunkMaxBytes = 16384;
    public const int WsMessageMaxBytes = 131072;
    public const int SnapshotWsMaxBytes = 131072;
    public const int SnapshotMaxBytes = 2097152;
    public const int SnapshotMaxRawBytes = 16777216;
    public const int InflateRatioMax = 64;
    public const int ChunksMax = 256;
    public const long ReorderWindowMs = 500;
    public const int ReorderMaxEnvelopes = 256;
    public const int SendQueueMaxBytes = 1048576;
    public const long SendQueueMaxAgeMs = 2000;
    public const int TextMaxUnits = 4096;
    public const int KeyMaxUnits = 32;
    public const int SelectValuesMax = 64;
    public const double CoordAbsMax = 100000;
    public const double WheelAbsMax = 100000;
    /// <summary>
    /// Both maxima equal int.MaxValue (2^31−1), although they are typed as long.
    /// </summary>
    public const long NodeIdMax = 2147483647;
    public const long CounterMax = 2147483647;
    public const int ViewportMax = 16384;
    public const int LogBatchMax = 50;
    public const int LogTestidMax = 128;
    public const int LogRouteMax = 256;
    public const long AckPendingMaxBytes = 2097152;
    public const long AckAgeMaxMs = 300000;
    public const int CmdResultCacheMax = 64;
    public const int PxTilesMax = 64;
    public const int PxKeyPartsMax = 3;
    public const int PxKeyframeMaxBytes = 393216;
    public const double PxDprMin = 0.25;
    public const double PxDprMax = 8;
    public const int PxInsetMax = 4096;
    public const int UiTreeMaxNodes = 2000;
    public const int UiTreeMaxDepth = 64;
    public const int UiLabelMax = 128;
    public const int TagMax = 128;
    public const int LongPressMinMs = 300;
    public const int LongPressMaxMs = 5000;
    public const int SwipeMinMs = 50;
    public const int SwipeMaxMs = 2000;
    public const int AckMaxPerSec = 5;
    public const int PxFpsMax = 5;
    public const int PxBytesPerSec = 262144;
    public const int UiTreePerSec = 2;

    /// <summary>
    /// Every timing below is in milliseconds.
    /// </summary>
    public const long OfferWindowMs = 120000;
    public const long SetupBudgetMs = 20000;
    public const long GraceMs = 5000;
    public const long ClientInputHoldMs = 1500;
    public const long HeartbeatMs = 2000;
    public const long LeaseMs = 6000;
    public const long DegradedAckMs = 3000;
    public const long PauseEndMs = 300000;
    public const long SessionMs = 3600000;
    /// <summary>
    /// The hard cap is twice `SessionMs` (7 200 000 against 3 600 000).
    /// </summary>
    public const long SessionCapMs = 7200000;
    public const long WsPingMs = 20000;
    public const long WsPongDeadlineMs = 5000;
    /// <summary>
    /// `ReconnectDelayMs` uses these two values as the base and ceiling of its exponential backoff.
    /// </summary>
    public const long ReconnectBaseMs = 500;
    public const long ReconnectCapMs = 8000;
    public const long ReconnectStableMs = 30000;
    public const long RotateYcMs = 3300000;
    public const long RotateAwsMs = 6600000;
    public const long RotateJitterMs = 30000;
    public const long RelayLeaseMs = 90000;

    public static readonly IReadOnlyList<string> Roles = ["host", "operator"];
    public static readonly IReadOnlyList<string> Kinds = [
        "snap.meta", "snap.chunk", "rr.events", "canvas.frame", "cmd", "cmd.result", "cursor", "ack",
        "resync.req", "hb", "state", "end", "px.meta", "px.frame", "ui.tree",
    ];
    /// <summary>
    /// Keys cover all 15 entries of `Kinds`, so a lookup for any listed kind succeeds; "hb" and
    /// "end" are the only kinds both roles may send.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyList<string>> KindSenders = new Dictionary<string, IReadOnlyList<string>>
    {
        ["snap.meta"] = ["host"], ["snap.chunk"] = ["host"], ["rr.events"] = ["host"], ["canvas.frame"] = ["host"],
        ["cmd.result"] = ["host"], ["state"] = ["host"],
        ["cmd"] = ["operator"], ["cursor"] = ["operator"], ["ack"] = ["operator"], ["resync.req"] = ["operator"],
        ["hb"] = ["host", "operator"], ["end"] = ["host", "operator"],
        ["px.meta"] = ["host"], ["px.frame"] = ["host"],
        ["ui.tree"] = ["host"],
    };
    public static readonly IReadOnlyList<string> KindsV2Only = ["px.meta", "px.frame", "ui.tree"];
    /// <summary>
    /// Only these kinds take part in sequencing; a kind such as "cursor" or "ack" is not in this
    /// list.
    /// </summary>
    public static readonly IReadOnlyList<string> SequencedKinds = ["snap.meta", "snap.chunk", "rr.events", "cmd", "px.meta", "px.frame", "ui.tree"];
    public static readonly IReadOnlyList<string> BinaryKinds = ["snap.chunk", "rr.events", "canvas.frame", "px.frame", "ui.tree"];
    /// <summary>
    /// Each deflated kind is also in `BinaryKinds`, so compression applies only to binary payloads.
    /// </summary>
    public static readonly IReadOnlyList<string> DeflateKinds = ["snap.chunk", "rr.events", "ui.tree"];
    /// <summary>
    /// None of these kinds is binary; "cmd" is both sequenced and prioritised.
    /// </summary>
    public static readonly IReadOnlyList<string> PriorityKinds = ["cursor", "cmd", "cmd.result", "ack", "hb", "state", "end", "resync.req"];
    public static readonly IReadOnlyList<string> SnapVia = ["ws", "https"];
    public static readonly IReadOnlyList<string> CanvasTypes = ["image/webp", "image/png", "image/jpeg"];
    public static readonly IReadOnlyList<string> AckErrors = ["decode", "hash", "base", "apply", "size"];
    public static readonly IReadOnlyList<string> ResyncReasons = ["gap", "hash", "decode", "base", "apply", "overflow", "new_viewer", "manual", "epoch"];
    public static readonly IReadOnlyList<string> PxOrientations = ["portrait", "landscape"];
    public static readonly IReadOnlyList<string> UiRoles = ["screen", "dialog", "menu", "list", "item", "tab", "button", "link", "input", "toggle", "checkbox", "text", "image", "other"];
    public static readonly IReadOnlyList<string> UiScroll = ["v", "h", "both"];

    public static readonly IReadOnlyList<string> CommandOps = [
        "pdown", "pmove", "pup", "click", "dblclick", "contextmenu", "wheel", "scroll", "reveal", "focus",
        "text", "setValue", "key", "select", "paste", "nav", "tap", "longPress", "swipe", "scrollBy",
    ];
    public static readonly IReadOnlyDictionary<string, string> CommandClass = new Dictionary<string, string>
    {
        ["pdown"] = "pointer", ["pmove"] = "pointer", ["pup"] = "pointer", ["click"] = "pointer",
        ["dblclick"] = "pointer", ["contextmenu"] = "pointer",
        ["wheel"] = "nav", ["scroll"] = "nav", ["reveal"] = "nav", ["focus"] = "nav",
        ["nav"] = "nav",
        ["text"] = "input", ["setValue"] = "input", ["key"] = "input", ["select"] = "input", ["paste"] = "input",
        // Native-only ops are tagged too, so every op is classified.
        ["tap"] = "pointer", ["longPress"] = "pointer", ["swipe"] = "pointer",
        ["scrollBy"] = "nav",
    };
    /// <summary>
    /// Subset of `CommandOps` that native hosts accept: the four native-only ops plus "text", "key"
    /// and "nav", which are shared with web.
    /// </summary>
    public static readonly IReadOnlyList<string> NativeCommandOps = ["tap", "longPress", "swipe", "scrollBy", "text", "key", "nav"];
    public static readonly IReadOnlyList<string> NativeAddressing = ["tag", "pt"];
    public static readonly IReadOnlyList<string> ReadSafeKeys = ["Escape", "Tab", "ArrowUp", "ArrowDown", "ArrowLeft", "ArrowRight", "PageUp", "PageDown", "Home", "End"];
    public static readonly IReadOnlyList<string> PointerTypes = ["mouse", "touch", "pen"];
    public static readonly IReadOnlyList<string> NavDirs = ["back", "forward"];

    public static readonly IReadOnlyList<string> CmdOutcomes = [
        "ok", "denied", "unsupported", "stale_epoch", "stale_node", "occluded", "offscreen", "no_focus", "paused",
        "grace", "client_input", "invalid", "unsynced", "expired",
    ];
    // Outcome codes first shipped in v2 — v1 cmd.result peers must never see them.
    public static readonly IReadOnlyList<string> CmdOutcomesV2Only = ["unsynced", "expired"];
    /// <summary>
    /// Only five outcomes have sub-reasons; looking up "ok", "paused" or any other outcome finds no
    /// entry.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyList<string>> CmdReasons = new Dictionary<string, IReadOnlyList<string>>
    {
        ["denied"] = ["route", "marker", "read_scope", "account"],
        ["unsupported"] = ["file_picker", "op", "element", "addr"],
        ["stale_node"] = ["node_missing", "node_detached"],
        ["unsynced"] = ["syncing", "degraded"],
        ["expired"] = ["lease", "deadline"],
    };
    public static readonly IReadOnlyList<string> ChannelStates = ["syncing", "active", "paused"];
    public static readonly IReadOnlyList<string> PauseReasons = ["host_hidden", "host_offline", "operator_offline"];
    public static readonly IReadOnlyList<string> EndReasons = ["client_cancel", "operator_end", "offer_expired", "claim_expired", "setup_timeout", "expired", "host_gone", "operator_gone", "revoked", "error"];
    public static readonly IReadOnlyList<string> Relations = ["root", "direct", "ancestor", "account"];
    public static readonly IReadOnlyList<string> Scopes = ["read", "manage"];
    public static readonly IReadOnlyList<string> HostKinds = ["web", "native"];
    public static readonly IReadOnlyList<string> HostPlatforms = ["android", "ios", "windows"];

    // `app` → friendly product name for the viewer's line; the map IS
    // the allow-list (an unmapped app renders generic).
    public static readonly IReadOnlyDictionary<string, string> HostAppNames = new Dictionary<string, string>
    {
        ["admin"] = "Garvora Business", ["pos"] = "Garvora POS", ["waiter"] = "Garvora Team",
        ["kds"] = "Garvora KDS", ["courier"] = "Garvora Courier", ["courier-gig"] = "Garvora Rider",
        ["studio"] = "Garvora Studio", ["camera"] = "Garvora Camera",
        ["customer-display"] = "Garvora Customer Display", ["digital-worker"] = "Garvora Digital Worker",
        ["phone"] = "Garvora Phone", ["support"] = "Garvora Support",
    };
    /// <summary>
    /// Keys mirror `HostPlatforms`; `HostLabel` falls back to the raw platform string for anything
    /// unmapped.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> HostPlatformNames = new Dictionary<string, string>
    {
        ["android"] = "Android", ["ios"] = "iOS", ["windows"] = "Windows",
    };

    public static readonly IReadOnlyList<string> ClientActions = ["rs.join", "rs.send", "rs.leave", "rs.ping"];
    public static readonly IReadOnlyList<string> WsErrors = [
        "bad_frame", "too_large", "version", "bad_envelope", "not_joined", "join_denied", "wrong_session",
        "wrong_role", "superseded", "rate_limited", "peer_absent", "ended", "undelivered", "delivery_unknown",
    ];
    /// <summary>
    /// Both lists are subsets of `WsErrors`: one set is fatal to the connection, the other reports
    /// failed or uncertain delivery.
    /// </summary>
    public static readonly IReadOnlyList<string> WsFatalErrors = ["join_denied", "superseded", "ended", "version"];
    public static readonly IReadOnlyList<string> WsDeliveryErrors = ["peer_absent", "undelivered", "delivery_unknown"];
    public static readonly IReadOnlyList<string> ServerFrameTypes = ["rs.joined", "rs.env", "rs.peer", "rs.ended", "rs.error", "rs.pong", "rs.lease"];

    public const string SideQuery = "as";
    /// <summary>
    /// Public pattern strings end in `$`; the compiled regexes below swap it for `\z`.
    /// </summary>
    public const string SessionIdPattern = @"^rs_[0-9a-z]{20,40}$";
    public const string WaitIdPattern = @"^rw_[0-9a-z]{20,40}$";
    public const string RequestIdPattern = @"^rq_[0-9a-z]{20,40}$";
    public const string SnapIdPattern = @"^[0-9A-Za-z_-]{8,40}$";
    public const string HandlePattern = @"^[A-Za-z0-9_-]{43}$";
    /// <summary>
    /// `RsBytes.Sha256Hex` output (64 lowercase hex characters) matches this pattern; uppercase hex
    /// does not.
    /// </summary>
    public const string HashPattern = @"^[0-9a-f]{64}$";
    public const string TagPattern = @"^[A-Za-z0-9_.:-]{1,128}$";
    public const string HostAppPattern = @"^[a-z][a-z0-9-]{0,31}$";
    public const string HostVersionPattern = @"^[0-9A-Za-z][0-9A-Za-z.+_-]{0,31}$";
    /// <summary>
    /// No IgnoreCase flag is set, so every pattern below matches case-sensitively.
    /// </summary>
    const RegexOptions Re = RegexOptions.CultureInvariant;
    /// <summary>
    /// In .NET, `$` also matches before a trailing "\n", so "rs_…\n" would pass; replacing it with
    /// `\z` anchors at the absolute end of the string. Each pattern has a single `$`, so Replace
    /// alters only the anchor.
    /// </summary>
    public static readonly Regex SessionId = new(SessionIdPattern.Replace("$", @"\z"), Re);
    public static readonly Regex WaitId = new(WaitIdPattern.Replace("$", @"\z"), Re);
    public static readonly Regex RequestId = new(RequestIdPattern.Replace("$", @"\z"), Re);
    public static readonly Regex SnapId = new(SnapIdPattern.Replace("$", @"\z"), Re);
    public static readonly Regex Handle = new(HandlePattern.Replace("$", @"\z"), Re);
    public static readonly Regex Hash = new(HashPattern.Replace("$", @"\z"), Re);
    public static readonly Regex Tag = new(TagPattern.Replace("$", @"\z"), Re);
    public static readonly Regex HostApp = new(HostAppPattern.Replace("$", @"\z"), Re);
    public static readonly Regex HostVersion = new(HostVersionPattern.Replace("$", @"\z"), Re);
    /// <summary>
    /// Only the UTC "Z" form with 0–9 fractional digits is accepted; this checks shape only, so a
    /// value with month 13 still matches.
    /// </summary>
    public static readonly Regex Rfc3339Utc = new(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}(\.\d{1,9})?Z\z", Re);

    /// Full-jitter delay for reconnect attempt n; pure and testable.
    public static long ReconnectDelayMs(int attempt, double rand)
    {
        // Negative attempts count as 0. The upper clamp keeps Math.Pow bounded, and the 8000 ms
        // cap is reached by attempt 4 anyway.
        int a = Math.Clamp(attempt, 0, 30);
        // Worked example: attempt 3 gives 500·2³ = 4000. Attempt 5 gives min(8000, 16000) = 8000.
        double cap = Math.Min(ReconnectCapMs, ReconnectBaseMs * Math.Pow(2, a));
        // A rand outside [0, 1), including NaN (all comparisons false), becomes 0 and yields a
        // zero delay.
        double r = rand >= 0 && rand < 1 ? rand : 0;
        // Because r < 1, the result is in [0, cap), for example 4000 × 0.5 → 2000, and the largest
        // possible value is 7999.
        return (long)Math.Floor(cap * r);
    }

    /// Viewer line for the host: an unmapped app falls back to the brand
    /// name, an unmapped platform to its raw value; null for non-native hosts.
    public static (string App, string Platform)? HostLabel(HostInfo? host)
    {
        // The match on Kind is an exact, case-sensitive comparison, so "web", "Native" or any
        // other value produces null.
        if (host is null || host.Kind != "native")
        {
            return null;
        }
        // "pos" maps to "Garvora POS"; a null or unlisted app such as "xyz" gets the bare brand
        // "Garvora".
        string app = host.App is not null && HostAppNames.TryGetValue(host.App, out var a) ? a : "Garvora";
        // "ios" becomes "iOS", an unlisted "linux" stays "linux", and a null platform becomes the
        // empty string.
        string platform = host.Platform is not null && HostPlatformNames.TryGetValue(host.Platform, out var p) ? p : host.Platform ?? "";
        return (app, platform);
    }

    /// <summary>
    /// Null is never a member; other values need an exact, case-sensitive string match under
    /// default string equality.
    /// </summary>
    public static bool In(IReadOnlyList<string> list, string? v) => v is not null && list.Contains(v);
}

/// Host identity (rs.join hello.host).
public sealed record HostInfo(string Kind, string? Platform = null, string? App = null, string? Version = null);

/// A validation failure: its code and the offending field.
public sealed record Invalid(string Code, string? Field = null);

/// <summary>
/// Byte-level helpers for payload encoding, hashing and compression used alongside the `Rs` limits.
/// </summary>
public static class RsBytes
{
    /// base64 of a byte array, or a sub-range of it.
    public static string B64Encode(byte[] src, int off = 0, int len = -1)
        => Convert.ToBase64String(src, off, len < 0 ? src.Length - off : len);

    /// <summary>
    /// Strict decoder: returns null instead of throwing. The empty string decodes to an empty
    /// array, because `DecodedLen("")` is 0.
    /// </summary>
    public static byte[]? Unb64(string s)
    {
        // This pre-check rejects whitespace, inner padding and wrong lengths, which
        // `FromBase64String` would otherwise tolerate or report only by throwing.
        if (DecodedLen(s) < 0)
        {
            return null;
        }
        try
        {
            return Convert.FromBase64String(s);
        }
        catch (FormatException)
        {
            // Any input that passes the shape check but still fails to decode also maps to null.
            return null;
        }
    }

    /// <summary>
    /// Standard alphabet only (no '-' or '_'), with up to two '=' allowed only at the end.
    /// </summary>
    static readonly Regex B64 = new(@"^[A-Za-z0-9+/]*={0,2}\z", RegexOptions.CultureInvariant);

    public static int DecodedLen(string s)
    {
        // Returns -1 for a string whose length is not a multiple of 4 or that contains characters
        // outside the alphabet.
        if (s.Length % 4 != 0 || !B64.IsMatch(s))
        {
            return -1;
        }
        // Each 4 characters carry 3 bytes less the padding: "QUJD" → 3, "QUI=" → 2, "QQ==" → 1.
        int pad = s.EndsWith("==", StringComparison.Ordinal) ? 2 : s.EndsWith('=') ? 1 : 0;
        return s.Length / 4 * 3 - pad;
    }

    /// <summary>
    /// Returns 64 lowercase hex characters, the form `Rs.Hash` expects.
    /// </summary>
    public static string Sha256Hex(ReadOnlySpan<byte> b) => Convert.ToHexStringLower(SHA256.HashData(b));

    public static byte[] DeflateRaw(byte[] b)
    {
        // The capacity is only an initial guess of a quarter of the input, at least 64 bytes; the
        // stream grows as needed.
        using var o = new MemoryStream(Math.Max(64, b.Length / 4));
        // leaveOpen lets disposal flush the final deflate block without closing `o`. ToArray must
        // run after this block ends, or the output would be truncated.
        using (var d = new DeflateStream(o, CompressionLevel.SmallestSize, true))
        {
            d.Write(b, 0, b.Length);
        }
        // DeflateStream writes raw deflate data, with no zlib or gzip header, which `InflateRaw`
        // reads back.
        return o.ToArray();
    }

    /// Null when the data is invalid or the inflated size exceeds max.
    public static byte[]? InflateRaw(byte[] b, int max = Rs.SnapshotMaxRawBytes)
    {
        try
        {
            using var i = new MemoryStream(b);
            using var d = new DeflateStream(i, CompressionMode.Decompress);
            using var o = new MemoryStream(b.Length * 4);
            var buf = new byte[8192];
            int n;
            // The output is read in 8 KiB steps so the size limit is checked as it grows, rather
            // than after full decompression.
            while ((n = d.Read(buf, 0, buf.Length)) > 0)
            {
                o.Write(buf, 0, n);
                // The check runs after each write, so up to one extra buffer is held before
                // aborting. With max = 10000, for example, 8192 bytes pass, then 16384 exceeds the
                // limit and returns null. An output of exactly max is accepted.
                if (o.Length > max)
                {
                    return null;
                }
            }
            return o.ToArray();
        }
        catch (InvalidDataException)
        {
            return null;
        }
    }
}
