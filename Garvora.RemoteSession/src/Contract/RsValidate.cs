/*
 * Validates remote-session protocol JSON and returns the first violation it finds as an Invalid
 * code with an optional dotted field path, or null when the input passes. Envelope checks the
 * outer members, version, session, epoch, kind, role and sequence. It then hands binary kinds to
 * Binary and every kind to Body, and finishes with a cross-check of tile lengths for px.frame.
 * ClientFrameText parses a raw client frame and handles join, leave and ping itself; for any other
 * action it runs Envelope on the env member and remaps the codes into frame-level ones. The
 * remaining public methods each check a standalone request or the UI element tree on their own,
 * sharing only Bad and the same key-allowlist pattern.
 */
using System.Text.Json;

namespace Garvora.RemoteSession.Contract;

/// <summary>The RPC's <c>validateEnvelope</c>/<c>validateBody</c> and the
/// client-frame grammar — first violation, same codes, no reordering.</summary>
public static partial class RsValidate
{
    // Number.MAX_SAFE_INTEGER
    private const double MaxSafe = 9007199254740991;

    /// <summary>
    /// Allowlist handed to J.OnlyKeys as the first member check in Envelope, so an unexpected
    /// member is reported before any value is examined.
    /// </summary>
    private static readonly string[] EnvelopeKeys =
        ["version", "sessionId", "epoch", "role", "seq", "kind", "chunk", "bytes", "raw", "hash", "data", "body"];

    private static readonly string[] AtKeys = ["id", "dx", "dy"];

    /// <summary>
    /// Every failure in this class is built here. A null field marks a problem with the value as a
    /// whole rather than with one member of it.
    /// </summary>
    private static Invalid Bad(string code, string? field = null) => new(code, field);

    private static JsonElement? G(JsonElement o, string k) => J.Get(o, k);

    /// <summary>Envelope check, then the binary fields and the body of its kind.</summary>
    public static Invalid? Envelope(JsonElement? value, string? from = null, IReadOnlyList<int>? versions = null)
    {
        // A null value and a non-object value both fail here, before any member is looked up.
        if (value is not { ValueKind: JsonValueKind.Object } env) return Bad("not_object");
        if (J.OnlyKeys(env, EnvelopeKeys, "") is { } keys) return keys;
        var num = J.Num(G(env, "version"));
        // Version is kept only if it is a whole number smaller than int.MaxValue in magnitude. For
        // example, 2.0 becomes 2, while 2.5 or a non-number leaves parsed null and fails as
        // version.
        int? parsed = num is double d && d == Math.Floor(d) && Math.Abs(d) < int.MaxValue ? (int)d : null;
        // The optional versions list can only narrow Rs.ProtocolVersions; it cannot admit a
        // version missing from it.
        if (parsed is not int ver || !Rs.ProtocolVersions.Contains(ver) || (versions != null && !versions.Contains(ver)))
            return Bad("version", "version");
        if (!J.Matches(G(env, "sessionId"), Rs.SessionId)) return Bad("session", "sessionId");
        if (!J.IsInt(G(env, "epoch"), 1, int.MaxValue)) return Bad("epoch", "epoch");
        if (!J.OneOf(G(env, "kind"), Rs.Kinds)) return Bad("kind", "kind");
        // The null-forgiving read relies on the OneOf check just above having already rejected a
        // missing or unlisted kind.
        var kind = J.Str(G(env, "kind"))!;
        // A v2-only kind in an envelope of version 1 or lower gets the same kind code as an
        // unknown kind.
        if (ver < 2 && Rs.KindsV2Only.Contains(kind)) return Bad("kind", "kind");
        if (G(env, "role").HasValue && !J.OneOf(G(env, "role"), Rs.Roles)) return Bad("role", "role");
        var role = J.Str(G(env, "role"));
        // The caller's from takes precedence over the envelope's own role. With neither present,
        // sender is null and the role_kind check below is skipped.
        var sender = from ?? role;
        // When both from and an envelope role are present they must be equal, so the envelope
        // cannot claim a different role than the one the caller passed in.
        if (from != null && G(env, "role").HasValue && role != from) return Bad("role", "role");
        if (sender != null && !Rs.KindSenders[kind].Contains(sender)) return Bad("role_kind", "kind");
        // Sequenced kinds need seq of at least 1. All other kinds must leave seq out entirely, so
        // a stray seq is an error rather than being ignored.
        if (Rs.SequencedKinds.Contains(kind))
        {
            if (!J.IsInt(G(env, "seq"), 1, int.MaxValue)) return Bad("seq", "seq");
        }
        else if (G(env, "seq").HasValue) return Bad("seq", "seq");
        // Binary kinds have their payload members checked in Binary. Any other kind carrying one
        // of the five payload members fails, with that member's name as the field.
        if (Rs.BinaryKinds.Contains(kind))
        {
            if (Binary(env, kind) is { } bin) return bin;
        }
        else
        {
            foreach (var k in new[] { "chunk", "bytes", "raw", "hash", "data" })
                if (G(env, k).HasValue) return Bad("field", k);
        }
        // Body runs only after every envelope-level check has passed, so a body error is never
        // reported for an envelope that already failed.
        if (Body(kind, G(env, "body"), ver) is { } body) return body;
        // This check needs both the envelope and the body: the tile len values must add up exactly
        // to the envelope's bytes. Body has already accepted tiles as a non-empty array of objects
        // with integer len. Example: tiles with len 4000 and 2500 need bytes 6500.
        if (kind == "px.frame")
        {
            double total = 0;
            foreach (var tile in G(env, "body")!.Value.GetProperty("tiles").EnumerateArray())
                total += J.Dbl(J.Get(tile, "len"));
            if (total != J.Dbl(G(env, "bytes"))) return Bad("body", "body.tiles");
        }
        return null;
    }

    /// <summary>
    /// Checks a binary payload: the declared byte count, the hash, the data string measured with
    /// RsBytes.DecodedLen, raw size and ratio for deflate kinds, and then the optional chunk
    /// descriptor. A single frame holds at most 16384 decoded bytes, so a larger payload must be
    /// split into ceil(bytes / 16384) chunks.
    /// </summary>
    private static Invalid? Binary(JsonElement v, string kind)
    {
        if (!J.IsInt(G(v, "bytes"), 1, 131072)) return Bad("bytes", "bytes");
        var bytes = J.Long(G(v, "bytes"));
        if (!J.Matches(G(v, "hash"), Rs.Hash)) return Bad("hash", "hash");
        var data = J.Str(G(v, "data"));
        if (data == null) return Bad("data", "data");
        var decoded = RsBytes.DecodedLen(data);
        // The decoded length is checked against the per-frame ceiling before any chunk arithmetic,
        // so an oversized data string fails as data even when chunk is also wrong.
        if (decoded < 1 || decoded > 16384) return Bad("data", "data");
        if (Rs.DeflateKinds.Contains(kind))
        {
            if (!J.IsInt(G(v, "raw"), 1, 16777216)) return Bad("raw", "raw");
            // Raw may be at most 64 times bytes. For example, bytes 2000 allows raw up to 128000,
            // and raw 128001 fails with ratio.
            if (J.Long(G(v, "raw")) > bytes * 64) return Bad("ratio", "raw");
        }
        else if (G(v, "raw").HasValue) return Bad("raw", "raw");
        // Examples: bytes 40000 gives ceil(2.44) = 3 chunks, and bytes 16384 gives exactly 1.
        var chunks = (long)Math.Ceiling(bytes / 16384d);
        var chunk = G(v, "chunk");
        // Without chunk, the whole payload is in this frame, so the decoded length must equal
        // bytes exactly. Because decoded is capped at 16384, this also limits such frames to bytes
        // of 16384 or less.
        if (!chunk.HasValue) return decoded != bytes ? Bad("data", "data") : null;
        if (chunk.Value.ValueKind != JsonValueKind.Object) return Bad("chunk", "chunk");
        if (J.OnlyKeys(chunk.Value, ["i", "n"], "chunk.") is { } ck) return ck;
        // n must be from 2 to 256 and must also equal the computed chunk count, so a one-chunk
        // payload can never carry chunk. With bytes capped at 131072, the computed count never
        // exceeds 8, so in practice n is 2 to 8.
        if (!J.IsInt(J.Get(chunk, "n"), 2, 256) || J.Long(J.Get(chunk, "n")) != chunks) return Bad("chunk", "chunk.n");
        var n = J.Long(J.Get(chunk, "n"));
        if (!J.IsInt(J.Get(chunk, "i"), 0, n - 1)) return Bad("chunk", "chunk.i");
        // Every chunk except the last carries exactly 16384 bytes, and the last carries the
        // remainder. Example: with bytes 40000 and n 3, chunks 0 and 1 need 16384 each and chunk 2
        // needs 40000 - 2 * 16384 = 7232.
        var expected = J.Long(J.Get(chunk, "i")) < n - 1 ? 16384L : bytes - (n - 1) * 16384L;
        return decoded != expected ? Bad("data", "data") : null;
    }

    /// <summary>
    /// Per-kind body grammar. Each case first restricts the body's members with Keys, then checks
    /// members in a fixed order and returns the first failure, with field paths built by BodyField.
    /// ver switches the member sets for ack and state and rejects v2-only cmd.result outcomes in
    /// version 1. A kind with no case falls to the default and reports a kind error.
    /// </summary>
    private static Invalid? Body(string kind, JsonElement? body, int ver)
    {
        // rr.events is the only kind whose body must be absent; every other kind needs an object
        // body.
        if (kind == "rr.events") return body.HasValue ? Bad("field", "body") : null;
        if (body is not { ValueKind: JsonValueKind.Object } b) return Bad("body", "body");
        switch (kind)
        {
            case "snap.meta":
            {
                if (Keys(["snap", "via", "enc", "bytes", "raw", "hash", "chunks", "w", "h"]) is { } bad) return bad;
                if (!J.Matches(Prop("snap"), Rs.SnapId)) return Bad("body", BodyField("snap"));
                if (!J.OneOf(Prop("via"), Rs.SnapVia)) return Bad("body", BodyField("via"));
                // enc has a single accepted value, compared directly rather than through a set.
                if (J.Str(Prop("enc")) != "deflate-raw") return Bad("body", BodyField("enc"));
                if (!J.IsInt(Prop("bytes"), 1, 2097152)) return Bad("body", BodyField("bytes"));
                if (!J.IsInt(Prop("raw"), 1, 16777216)) return Bad("body", BodyField("raw"));
                // This is the same 64-times cap as in Binary, reported as ratio rather than body.
                if (J.Long(Prop("raw")) > J.Long(Prop("bytes")) * 64) return Bad("ratio", BodyField("raw"));
                if (!J.Matches(Prop("hash"), Rs.Hash)) return Bad("body", BodyField("hash"));
                // With via ws, bytes is capped at 131072 and chunks must equal ceil(bytes /
                // 16384); for example, 50000 bytes needs chunks 4. Any other via requires chunks
                // to be exactly 0. An oversize ws snapshot is reported under via.
                if (J.Str(Prop("via")) == "ws")
                {
                    if (J.Long(Prop("bytes")) > 131072) return Bad("body", BodyField("via"));
                    if (J.Num(Prop("chunks")) != Math.Ceiling(J.Dbl(Prop("bytes")) / 16384d))
                        return Bad("body", BodyField("chunks"));
                }
                else if (J.Num(Prop("chunks")) != 0) return Bad("body", BodyField("chunks"));
                if (!J.IsInt(Prop("w"), 1, 16384)) return Bad("body", BodyField("w"));
                if (!J.IsInt(Prop("h"), 1, 16384)) return Bad("body", BodyField("h"));
                return null;
            }
            case "snap.chunk":
            {
                if (Keys(["snap"]) is { } bad) return bad;
                if (!J.Matches(Prop("snap"), Rs.SnapId)) return Bad("body", BodyField("snap"));
                return null;
            }
            case "canvas.frame":
            {
                if (Keys(["id", "fid", "w", "h", "type"]) is { } bad) return bad;
                if (!J.IsInt(Prop("id"), 1, int.MaxValue)) return Bad("body", BodyField("id"));
                if (!J.IsInt(Prop("fid"), 1, int.MaxValue)) return Bad("body", BodyField("fid"));
                if (!J.IsInt(Prop("w"), 1, 16384)) return Bad("body", BodyField("w"));
                if (!J.IsInt(Prop("h"), 1, 16384)) return Bad("body", BodyField("h"));
                if (!J.OneOf(Prop("type"), Rs.CanvasTypes)) return Bad("body", BodyField("type"));
                return null;
            }
            case "cmd":
                // Command receives the body. prefix so its field paths match those of the other
                // cases.
                return Command(b, "body.");
            case "cmd.result":
            {
                if (Keys(["ref", "outcome", "reason"]) is { } bad) return bad;
                if (!J.IsInt(Prop("ref"), 1, int.MaxValue)) return Bad("body", BodyField("ref"));
                if (!J.OneOf(Prop("outcome"), Rs.CmdOutcomes)) return Bad("body", BodyField("outcome"));
                var outcome = J.Str(Prop("outcome"))!;
                // v2-only outcomes are refused in version 1 envelopes even though they appear in
                // Rs.CmdOutcomes.
                if (ver < 2 && Rs.CmdOutcomesV2Only.Contains(outcome)) return Bad("body", BodyField("outcome"));
                // Outcomes that have an entry in Rs.CmdReasons check reason against that entry
                // with no presence test first, unlike LogRequest, which checks reason only when it
                // is present. Outcomes without an entry must leave reason out.
                if (Rs.CmdReasons.TryGetValue(outcome, out var reasons))
                {
                    if (!J.OneOf(Prop("reason"), reasons)) return Bad("body", BodyField("reason"));
                }
                else if (Prop("reason").HasValue) return Bad("body", BodyField("reason"));
                return null;
            }
            case "cursor":
            {
                if (Keys(["id", "dx", "dy", "off"]) is { } bad) return bad;
                // There are two exclusive shapes: off true with no id, dx or dy, or id, dx and dy
                // without off. An explicit off false is rejected rather than treated as absent.
                if (Prop("off").HasValue)
                {
                    if (J.Bool(Prop("off")) != true) return Bad("body", BodyField("off"));
                    if (Prop("id").HasValue || Prop("dx").HasValue || Prop("dy").HasValue)
                        return Bad("body", BodyField("off"));
                    return null;
                }
                if (!J.IsInt(Prop("id"), 1, int.MaxValue)) return Bad("body", BodyField("id"));
                if (!J.IsNum(Prop("dx"), 100000)) return Bad("body", BodyField("dx"));
                if (!J.IsNum(Prop("dy"), 100000)) return Bad("body", BodyField("dy"));
                return null;
            }
            case "ack":
            {
                // Version 2 adds rcv, bytes and age; in version 1 the allowlist rejects those
                // members.
                var v2 = ver >= 2;
                var bad = v2
                    ? Keys(["snap", "lastSeq", "rcv", "queue", "bytes", "age", "visible", "err"])
                    : Keys(["snap", "lastSeq", "queue", "visible", "err"]);
                if (bad != null) return bad;
                if (!J.Matches(Prop("snap"), Rs.SnapId)) return Bad("body", BodyField("snap"));
                if (!J.IsInt(Prop("lastSeq"), 0, int.MaxValue)) return Bad("body", BodyField("lastSeq"));
                // rcv may not be lower than lastSeq: lastSeq 10 with rcv 9 fails, while rcv 10
                // passes.
                if (v2 && !J.IsInt(Prop("rcv"), J.Dbl(Prop("lastSeq")), int.MaxValue)) return Bad("body", BodyField("rcv"));
                if (!J.IsInt(Prop("queue"), 0, 256)) return Bad("body", BodyField("queue"));
                if (v2 && !J.IsInt(Prop("bytes"), 0, 2097152)) return Bad("body", BodyField("bytes"));
                if (v2 && !J.IsInt(Prop("age"), 0, 300000)) return Bad("body", BodyField("age"));
                if (J.Bool(Prop("visible")) == null) return Bad("body", BodyField("visible"));
                if (Prop("err").HasValue && !J.OneOf(Prop("err"), Rs.AckErrors)) return Bad("body", BodyField("err"));
                return null;
            }
            case "resync.req":
            {
                if (Keys(["reason", "lastSeq"]) is { } bad) return bad;
                if (!J.OneOf(Prop("reason"), Rs.ResyncReasons)) return Bad("body", BodyField("reason"));
                if (!J.IsInt(Prop("lastSeq"), 0, int.MaxValue)) return Bad("body", BodyField("lastSeq"));
                return null;
            }
            case "hb":
            {
                if (Keys(["ts", "echo", "visible"]) is { } bad) return bad;
                // ts and echo are bounded by MaxSafe rather than int.MaxValue, so values beyond
                // 32-bit range are accepted.
                if (!J.IsInt(Prop("ts"), 0, MaxSafe)) return Bad("body", BodyField("ts"));
                if (Prop("echo").HasValue && !J.IsInt(Prop("echo"), 0, MaxSafe)) return Bad("body", BodyField("echo"));
                if (J.Bool(Prop("visible")) == null) return Bad("body", BodyField("visible"));
                return null;
            }
            case "state":
            {
                var v2 = ver >= 2;
                var bad = v2
                    ? Keys(["state", "reason", "holdMs", "graceMs", "rev"])
                    : Keys(["state", "reason", "holdMs", "graceMs"]);
                if (bad != null) return bad;
                if (!J.OneOf(Prop("state"), Rs.ChannelStates)) return Bad("body", BodyField("state"));
                // Only the paused state takes a reason, drawn from Rs.PauseReasons; every other
                // state must leave reason out.
                if (J.Str(Prop("state")) == "paused")
                {
                    if (!J.OneOf(Prop("reason"), Rs.PauseReasons)) return Bad("body", BodyField("reason"));
                }
                else if (Prop("reason").HasValue) return Bad("body", BodyField("reason"));
                // holdMs and graceMs are optional in both versions, while rev is required from
                // version 2 on.
                if (Prop("holdMs").HasValue && !J.IsInt(Prop("holdMs"), 1, 1500)) return Bad("body", BodyField("holdMs"));
                if (Prop("graceMs").HasValue && !J.IsInt(Prop("graceMs"), 1, 5000)) return Bad("body", BodyField("graceMs"));
                if (v2 && !J.IsInt(Prop("rev"), 1, int.MaxValue)) return Bad("body", BodyField("rev"));
                return null;
            }
            case "end":
            {
                if (Keys(["reason"]) is { } bad) return bad;
                if (!J.OneOf(Prop("reason"), Rs.EndReasons)) return Bad("body", BodyField("reason"));
                return null;
            }
            case "px.meta":
            {
                if (Keys(["snap", "w", "h", "dpr", "orientation", "insets", "addr"]) is { } bad) return bad;
                if (!J.Matches(Prop("snap"), Rs.SnapId)) return Bad("body", BodyField("snap"));
                if (!J.IsInt(Prop("w"), 1, 16384)) return Bad("body", BodyField("w"));
                if (!J.IsInt(Prop("h"), 1, 16384)) return Bad("body", BodyField("h"));
                // A dpr below 0.25 fails even when it passes the IsNum check.
                if (!J.IsNum(Prop("dpr"), 8) || J.Dbl(Prop("dpr")) < 0.25) return Bad("body", BodyField("dpr"));
                if (!J.OneOf(Prop("orientation"), Rs.PxOrientations)) return Bad("body", BodyField("orientation"));
                if (Prop("insets") is { } insets)
                {
                    if (insets.ValueKind != JsonValueKind.Object) return Bad("body", BodyField("insets"));
                    if (J.OnlyKeys(insets, ["top", "right", "bottom", "left"], "body.insets.") is { } ik) return ik;
                    // Sides are checked in alphabetical order, which decides which side is
                    // reported when several are bad.
                    foreach (var side in new[] { "bottom", "left", "right", "top" })
                        if (!J.IsInt(J.Get(insets, side), 0, 4096)) return Bad("body", BodyField("insets." + side));
                }
                // addr must be a non-empty array no longer than Rs.NativeAddressing. Together with
                // the duplicate check below, this means each listed tag can appear at most once.
                if (Prop("addr") is not { ValueKind: JsonValueKind.Array } addr
                    || addr.GetArrayLength() < 1 || addr.GetArrayLength() > Rs.NativeAddressing.Count)
                    return Bad("body", BodyField("addr"));
                var seen = new List<string>();
                foreach (var item in addr.EnumerateArray())
                {
                    var tag = J.Str(item);
                    if (!J.OneOf(item, Rs.NativeAddressing) || seen.Contains(tag!)) return Bad("body", BodyField("addr"));
                    seen.Add(tag!);
                }
                return null;
            }
            case "px.frame":
            {
                if (Keys(["fid", "key", "part", "w", "h", "tiles"]) is { } bad) return bad;
                if (!J.IsInt(Prop("fid"), 1, int.MaxValue)) return Bad("body", BodyField("fid"));
                // key is required and must be a boolean; its value decides whether part is
                // allowed.
                if (J.Bool(Prop("key")) is not bool keyFrame) return Bad("body", BodyField("key"));
                if (Prop("part") is { } part)
                {
                    // part is allowed only on key frames. A key frame may be split into 2 or 3
                    // parts, with i from 0 to n - 1.
                    if (!keyFrame || part.ValueKind != JsonValueKind.Object) return Bad("body", BodyField("part"));
                    if (J.OnlyKeys(part, ["i", "n"], "body.part.") is { } pk) return pk;
                    if (!J.IsInt(J.Get(part, "n"), 2, 3)) return Bad("body", BodyField("part.n"));
                    if (!J.IsInt(J.Get(part, "i"), 0, J.Long(J.Get(part, "n")) - 1)) return Bad("body", BodyField("part.i"));
                }
                if (!J.IsInt(Prop("w"), 1, 16384)) return Bad("body", BodyField("w"));
                if (!J.IsInt(Prop("h"), 1, 16384)) return Bad("body", BodyField("h"));
                var width = J.Long(Prop("w"));
                var height = J.Long(Prop("h"));
                // A frame carries between 1 and 64 tiles, checked in array order.
                if (Prop("tiles") is not { ValueKind: JsonValueKind.Array } tiles
                    || tiles.GetArrayLength() < 1 || tiles.GetArrayLength() > 64)
                    return Bad("body", BodyField("tiles"));
                var i = 0;
                foreach (var tile in tiles.EnumerateArray())
                {
                    if (tile.ValueKind != JsonValueKind.Object) return Bad("body", BodyField($"tiles.{i}"));
                    if (J.OnlyKeys(tile, ["x", "y", "w", "h", "type", "len"], $"body.tiles.{i}.") is { } tk) return tk;
                    // Each tile must lie inside the frame. Example: for frame w 100, tile x may be
                    // 0..99, and tile x 60 allows tile w from 1 to 40; tile w 41 fails as
                    // tiles.i.w.
                    if (!J.IsInt(J.Get(tile, "x"), 0, width - 1)) return Bad("body", TileField("x"));
                    if (!J.IsInt(J.Get(tile, "y"), 0, height - 1)) return Bad("body", TileField("y"));
                    if (!J.IsInt(J.Get(tile, "w"), 1, width - J.Long(J.Get(tile, "x")))) return Bad("body", TileField("w"));
                    if (!J.IsInt(J.Get(tile, "h"), 1, height - J.Long(J.Get(tile, "y")))) return Bad("body", TileField("h"));
                    if (!J.OneOf(J.Get(tile, "type"), Rs.CanvasTypes)) return Bad("body", TileField("type"));
                    if (!J.IsInt(J.Get(tile, "len"), 1, 131072)) return Bad("body", TileField("len"));
                    // i is captured by TileField, so it is advanced only after every check on the
                    // current tile; otherwise the reported index would point at the next tile.
                    i++;
                }
                return null;

                string TileField(string k) => BodyField($"tiles.{i}.{k}");
            }
            case "ui.tree":
            {
                if (Keys(["rev", "n", "screen"]) is { } bad) return bad;
                if (!J.IsInt(Prop("rev"), 1, int.MaxValue)) return Bad("body", BodyField("rev"));
                if (!J.IsInt(Prop("n"), 0, 2000)) return Bad("body", BodyField("n"));
                // screen is optional; when present it must match Rs.Tag.
                if (Prop("screen").HasValue && !J.Matches(Prop("screen"), Rs.Tag)) return Bad("body", BodyField("screen"));
                return null;
            }
            default:
                return Bad("kind", "kind");
        }

        // Keys and Prop are bound to b, so every case reads and restricts the same body object.
        static string BodyField(string k) => "body." + k;
        Invalid? Keys(string[] allowed) => J.OnlyKeys(b, allowed, "body.");
        JsonElement? Prop(string k) => J.Get(b, k);
    }

    /// <summary>
    /// Returns a bool instead of an Invalid so the caller chooses the field name. x and y must both
    /// pass IsNum with bound 16384 and be non-negative.
    /// </summary>
    private static bool FramePointOk(JsonElement? v)
    {
        if (v is not { ValueKind: JsonValueKind.Object } p || J.OnlyKeys(p, ["x", "y"], "") is not null) return false;
        return J.IsNum(J.Get(p, "x"), 16384) && J.Dbl(J.Get(p, "x")) >= 0
            && J.IsNum(J.Get(p, "y"), 16384) && J.Dbl(J.Get(p, "y")) >= 0;
    }

    /// <summary>
    /// At least one of tag and pt must be present, and each one that is present must be well
    /// formed. When both are missing, the failure is reported under tag. prefix sets the start of
    /// the field path.
    /// </summary>
    private static Invalid? NativeAt(JsonElement c, string prefix)
    {
        var tag = J.Get(c, "tag");
        var pt = J.Get(c, "pt");
        if (!tag.HasValue && !pt.HasValue) return Bad("body", prefix + "tag");
        if (tag.HasValue && !J.Matches(tag, Rs.Tag)) return Bad("body", prefix + "tag");
        if (pt.HasValue && !FramePointOk(pt)) return Bad("body", prefix + "pt");
        return null;
    }

    /// Checks one client frame's JSON text; null = valid.
    public static Invalid? ClientFrameText(string text, string? from = null)
    {
        // Size is checked twice. Text over 32768 UTF-8 bytes fails before it is parsed. Text
        // between 30720 and 32768 bytes is parsed first, so a malformed frame or unknown action
        // reports bad_frame instead of too_large.
        var bytes = J.Utf8Bytes(text);
        if (bytes > 32768) return Bad("too_large");
        if (RsJson.Parse(text) is not { ValueKind: JsonValueKind.Object } parsed) return Bad("bad_frame");
        if (!J.OneOf(G(parsed, "action"), Rs.ClientActions)) return Bad("bad_frame", "action");
        if (bytes > 30720) return Bad("too_large");
        // Join, leave and ping are fully checked here and return directly. Every other allowed
        // action may carry only action and env, and falls through to the envelope check.
        switch (J.Str(G(parsed, "action")))
        {
            case "rs.join":
                if (Only("action", "handle") is { } jo) return jo;
                return J.Matches(G(parsed, "handle"), Rs.Handle) ? null : Bad("bad_frame", "handle");
            case "rs.leave": return Only("action");
            case "rs.ping":
                // ts is optional on ping; when present it must be an integer from 0 to MaxSafe.
                return Only("action", "ts") is { } pe ? pe : G(parsed, "ts") is { } ts && !J.IsInt(ts, 0, MaxSafe) ? Bad("bad_frame", "ts") : null;
            default:
                if (Only("action", "env") is { } ee) return ee;
                break;
        }
        // Envelope actions need a joined sender. from is passed on to Envelope, which then
        // requires the envelope's role and kind to fit it.
        if (from == null) return Bad("not_joined");
        if (Envelope(G(parsed, "env"), from) is not { } inner) return null;
        // Envelope codes are folded into frame-level codes. version keeps its code under
        // env.version, role and role_kind become wrong_role, and every other code becomes
        // bad_envelope. Example: an inner seq error becomes bad_envelope at env.seq, and an inner
        // not_object with no field becomes bad_envelope at env.
        return inner.Code switch
        {
            "version" => Bad("version", "env.version"),
            "role_kind" or "role" => Bad("wrong_role", "env." + (inner.Field ?? "kind")),
            _ => Bad("bad_envelope", "env" + (inner.Field == null ? "" : "." + inner.Field)),
        };

        // A stray member on the frame itself becomes bad_frame, with that member's path as the
        // field.
        Invalid? Only(params string[] allowed) =>
            J.OnlyKeys(parsed, allowed, "") is { } o ? Bad("bad_frame", o.Field) : null;
    }

    /// Element tree of the shared screen: ids, roles, depths that grow by at most one, bounds and flags.
    public static Invalid? UiTree(JsonElement? nodes, int? n = null)
    {
        // The tree is a flat node list of at most 2000 entries. When n is given, the list length
        // must match it exactly.
        if (nodes is not { ValueKind: JsonValueKind.Array } list || list.GetArrayLength() > 2000) return Bad("tree", "nodes");
        if (n is int count && list.GetArrayLength() != count) return Bad("tree", "n");
        // depth starts at -1, so the first node must have depth 0, and each later node may be at
        // most one level deeper than the previous one, capped at 64. Example: depths 0,1,2,1,0
        // pass, while 0,2 fails at nodes.1.depth.
        var depth = -1;
        var i = 0;
        foreach (var node in list.EnumerateArray())
        {
            if (node.ValueKind != JsonValueKind.Object) return Bad("tree", $"nodes.{i}");
            if (J.OnlyKeys(node, ["id", "role", "depth", "bounds", "label", "deny", "private", "scroll"], $"nodes.{i}.") is { } keys)
                return Bad("tree", keys.Field);
            if (!J.Matches(J.Get(node, "id"), Rs.Tag)) return Bad("tree", NodeField("id"));
            if (!J.OneOf(J.Get(node, "role"), Rs.UiRoles)) return Bad("tree", NodeField("role"));
            if (!J.IsInt(J.Get(node, "depth"), 0, Math.Min(64, depth + 1))) return Bad("tree", NodeField("depth"));
            // depth is updated only after this node's depth has passed, so it becomes the bound
            // for the next node.
            depth = J.Int(J.Get(node, "depth"));
            if (J.Get(node, "bounds") is not { ValueKind: JsonValueKind.Object } bounds
                || J.OnlyKeys(bounds, ["x", "y", "w", "h"], "") is not null)
                return Bad("tree", NodeField("bounds"));
            // x and y may be negative, while w and h must be non-negative; all four stay within
            // 100000 in magnitude.
            const double max = 100000;
            if (!J.IsInt(J.Get(bounds, "x"), -max, max) || !J.IsInt(J.Get(bounds, "y"), -max, max)
                || !J.IsInt(J.Get(bounds, "w"), 0, max) || !J.IsInt(J.Get(bounds, "h"), 0, max))
                return Bad("tree", NodeField("bounds"));
            // deny and private are either absent or true; false is rejected rather than treated as
            // absent.
            if (J.Get(node, "deny").HasValue && J.Bool(J.Get(node, "deny")) != true) return Bad("tree", NodeField("deny"));
            if (J.Get(node, "private").HasValue && J.Bool(J.Get(node, "private")) != true) return Bad("tree", NodeField("private"));
            // A node marked private may not carry a label. Otherwise a label must pass StrUnits
            // with bounds 1 and 128.
            if (J.Get(node, "label").HasValue
                && (J.Bool(J.Get(node, "private")) == true || !J.StrUnits(J.Get(node, "label"), 1, 128)))
                return Bad("tree", NodeField("label"));
            if (J.Get(node, "scroll").HasValue && !J.OneOf(J.Get(node, "scroll"), Rs.UiScroll)) return Bad("tree", NodeField("scroll"));
            i++;
        }
        return null;

        string NodeField(string k) => $"nodes.{i}.{k}";
    }

    public static Invalid? DeclineRequest(JsonElement? value)
    {
        // An empty object is accepted; rev is optional, but if present it must be an integer of at
        // least 1.
        if (value is not { ValueKind: JsonValueKind.Object } req) return Bad("bad_request");
        if (J.OnlyKeys(req, ["rev"], "") is { } keys) return Bad("bad_request", keys.Field);
        if (J.Get(req, "rev").HasValue && !J.IsInt(J.Get(req, "rev"), 1, int.MaxValue)) return Bad("bad_request", "rev");
        return null;
    }

    public static Invalid? ExtendRequest(JsonElement? value)
    {
        // sessionId is required and is checked with the same Rs.SessionId pattern as the
        // envelope's.
        if (value is not { ValueKind: JsonValueKind.Object } req) return Bad("bad_request");
        if (J.OnlyKeys(req, ["sessionId"], "") is { } keys) return Bad("bad_request", keys.Field);
        if (!J.Matches(J.Get(req, "sessionId"), Rs.SessionId)) return Bad("bad_request", "sessionId");
        return null;
    }

    public static Invalid? LogRequest(JsonElement? value)
    {
        if (value is not { ValueKind: JsonValueKind.Object } req) return Bad("bad_request");
        if (J.OnlyKeys(req, ["entries"], "") is { } keys) return Bad("bad_request", keys.Field);
        // A log request holds 1 to 50 entries, checked in order; the index of the first bad entry
        // appears in the field path.
        if (J.Get(req, "entries") is not { ValueKind: JsonValueKind.Array } entries
            || entries.GetArrayLength() < 1 || entries.GetArrayLength() > 50)
            return Bad("bad_request", "entries");
        var i = 0;
        foreach (var entry in entries.EnumerateArray())
        {
            if (entry.ValueKind != JsonValueKind.Object) return Bad("bad_request", $"entries.{i}");
            if (J.OnlyKeys(entry, ["at", "op", "outcome", "reason", "testid", "route"], $"entries.{i}.") is { } ek)
                return Bad("bad_request", ek.Field);
            if (!J.IsInt(J.Get(entry, "at"), 0, MaxSafe)) return Bad("bad_request", EntryField("at"));
            if (!J.OneOf(J.Get(entry, "op"), Rs.CommandOps)) return Bad("bad_request", EntryField("op"));
            if (!J.OneOf(J.Get(entry, "outcome"), Rs.CmdOutcomes)) return Bad("bad_request", EntryField("outcome"));
            // reason is optional here even for outcomes that have a reason list, while outcomes
            // without a list must leave it out. The null-forgiving read relies on the outcome
            // check just above.
            if (Rs.CmdReasons.TryGetValue(J.Str(J.Get(entry, "outcome"))!, out var reasons))
            {
                if (J.Get(entry, "reason").HasValue && !J.OneOf(J.Get(entry, "reason"), reasons))
                    return Bad("bad_request", EntryField("reason"));
            }
            else if (J.Get(entry, "reason").HasValue) return Bad("bad_request", EntryField("reason"));
            if (J.Get(entry, "testid").HasValue && !J.StrUnits(J.Get(entry, "testid"), 1, 128))
                return Bad("bad_request", EntryField("testid"));
            if (J.Get(entry, "route").HasValue)
            {
                var route = J.Str(J.Get(entry, "route"));
                // StrUnits runs first, so route[0] is read only after the length check has passed.
                // Example: /settings passes, while /a?b=1 or a route without a leading slash
                // fails.
                if (!J.StrUnits(J.Get(entry, "route"), 1, 256) || route![0] != '/' || route.Contains('?') || route.Contains('#'))
                    return Bad("bad_request", EntryField("route"));
            }
            i++;
        }
        return null;

        string EntryField(string k) => $"entries.{i}.{k}";
    }

    public static Invalid? ClaimRequest(JsonElement? value)
    {
        if (value is not { ValueKind: JsonValueKind.Object } req) return Bad("bad_request");
        if (J.OnlyKeys(req, ["code"], "") is { } keys) return Bad("bad_request", keys.Field);
        // code is required and must pass StrUnits with bounds 1 and 32; its content is not checked
        // here beyond that.
        if (!J.StrUnits(J.Get(req, "code"), 1, 32)) return Bad("bad_request", "code");
        return null;
    }
}
