/*
 * Validates remote-session JSON by stopping at the first failed check, so the reported field is
 * always the earliest failure in the order the checks run. Command looks the op up in the OpKeys
 * table and rejects keys outside that op's list. It then checks the address and the shared range
 * keys, and last the op-specific fields. ServerFrame picks an allowed key set by frame type and
 * rejects extra keys. It then runs a conditional chain per type that yields one bad field name,
 * and for rs.env it hands the inner envelope to Envelope.
 */
using System.Text.Json;

namespace Garvora.RemoteSession.Contract;

public static partial class RsValidate
{
    // Keys each op may carry besides "op"; web ops address a node through "at", native ops through tag/pt.
    private static readonly IReadOnlyDictionary<string, string[]> OpKeys = new Dictionary<string, string[]>
    {
        ["pdown"] = ["at", "pointerType", "button", "mods"], ["pmove"] = ["at", "pointerType", "button", "mods"],
        ["pup"] = ["at", "pointerType", "button", "mods"], ["click"] = ["at", "pointerType", "button", "mods"],
        ["dblclick"] = ["at", "pointerType", "button", "mods"], ["contextmenu"] = ["at", "pointerType", "button", "mods"],
        ["wheel"] = ["at", "dx", "dy", "mods"], ["scroll"] = ["at", "dx", "dy"], ["reveal"] = ["at"], ["focus"] = ["at"],
        ["setValue"] = ["at", "value"], ["select"] = ["at", "values"], ["paste"] = ["at", "text"],
        ["text"] = ["tag", "insert"], ["key"] = ["key", "code", "mods"], ["nav"] = ["dir"],
        ["tap"] = ["tag", "pt"], ["longPress"] = ["tag", "pt", "ms"], ["swipe"] = ["tag", "pt", "to", "ms"],
        ["scrollBy"] = ["tag", "pt", "dx", "dy"],
    };

    /// <summary>One command object (the body of a <c>cmd</c>): its op, only that op's keys and
    /// each value in range. <paramref name="prefix"/> goes before every reported field.</summary>
    public static Invalid? Command(JsonElement? cmd, string prefix)
    {
        // A missing or non-object body is reported under the prefix without its trailing dots, so
        // "cmd." reports "cmd"; an empty prefix reports no field at all.
        if (cmd is not { ValueKind: JsonValueKind.Object } c) return Bad("body", prefix.TrimEnd('.') is { Length: > 0 } p ? p : null);
        // The op is checked against Rs.CommandOps before OpKeys is indexed with it.
        if (!J.OneOf(G(c, "op"), Rs.CommandOps)) return Bad("body", prefix + "op");
        var op = J.Str(G(c, "op"))!;
        // Only the op's own keys plus "op" may appear; the value checks below decide which of them
        // must be present.
        if (J.OnlyKeys(c, [.. OpKeys[op], "op"], prefix) is { } keys) return keys;
        // A missing "at" also fails here, because At returns false for a null element, so web ops
        // need an address.
        if (OpKeys[op].Contains("at") && At(G(c, "at")) is false) return Bad("body", prefix + "at");
        // Native ops take their point check from NativeAt, which returns its own report with the
        // field already named.
        if (OpKeys[op].Contains("pt") && NativeAt(c, prefix) is { } at) return at;
        // The Opt guards make pointerType, button and mods optional; a present value must pass its
        // set or range.
        if (Opt("pointerType") && !J.OneOf(G(c, "pointerType"), Rs.PointerTypes)) return Bad("body", prefix + "pointerType");
        if (Opt("button") && !J.IsInt(G(c, "button"), 0, 4)) return Bad("body", prefix + "button");
        if (Opt("mods") && !J.IsInt(G(c, "mods"), 0, 15)) return Bad("body", prefix + "mods");
        // dx and dy are checked as a pair, and the report names dx when dx fails, otherwise dy;
        // for example, a valid dx with an out-of-bound dy reports "dy".
        if (OpKeys[op].Contains("dx") && !(J.IsNum(G(c, "dx"), Rs.WheelAbsMax) && J.IsNum(G(c, "dy"), Rs.WheelAbsMax)))
            return Bad("body", prefix + (J.IsNum(G(c, "dx"), Rs.WheelAbsMax) ? "dy" : "dx"));
        // A case whose when-guard is false falls through to the next matching label, so both
        // "text" checks, both "key" checks and both "swipe" checks run in turn until one fails.
        switch (op)
        {
            // setValue accepts an empty string, while paste needs at least one unit.
            case "setValue" when !J.StrUnits(G(c, "value"), 0, Rs.TextMaxUnits): return Bad("body", prefix + "value");
            case "paste" when !J.StrUnits(G(c, "text"), 1, Rs.TextMaxUnits): return Bad("body", prefix + "text");
            // values must be an array of at most SelectValuesMax items, and each item must be a
            // string within the text limit.
            case "select" when G(c, "values") is not { ValueKind: JsonValueKind.Array } vs || vs.GetArrayLength() > Rs.SelectValuesMax
                || vs.EnumerateArray().Any(v => !J.StrUnits(v, 0, Rs.TextMaxUnits)):
                return Bad("body", prefix + "values");
            // The tag of a text op is optional but must match the Rs.Tag pattern when it is given.
            case "text" when Opt("tag") && !J.Matches(G(c, "tag"), Rs.Tag): return Bad("body", prefix + "tag");
            case "text" when !J.StrUnits(G(c, "insert"), 0, Rs.TextMaxUnits): return Bad("body", prefix + "insert");
            // key must be a non-empty string; code is optional and has the same length bounds.
            case "key" when !J.StrUnits(G(c, "key"), 1, Rs.KeyMaxUnits): return Bad("body", prefix + "key");
            case "key" when Opt("code") && !J.StrUnits(G(c, "code"), 1, Rs.KeyMaxUnits): return Bad("body", prefix + "code");
            case "nav" when !J.OneOf(G(c, "dir"), Rs.NavDirs): return Bad("body", prefix + "dir");
            // swipe needs a valid destination point in "to"; its optional ms uses swipe bounds,
            // which differ from the longPress bounds below.
            case "swipe" when !FramePointOk(G(c, "to")): return Bad("body", prefix + "to");
            case "swipe" when Opt("ms") && !J.IsInt(G(c, "ms"), Rs.SwipeMinMs, Rs.SwipeMaxMs): return Bad("body", prefix + "ms");
            case "longPress" when Opt("ms") && !J.IsInt(G(c, "ms"), Rs.LongPressMinMs, Rs.LongPressMaxMs): return Bad("body", prefix + "ms");
        }
        // A null result means the command passed every check.
        return null;

        // True when the key is present in the command object.
        bool Opt(string k) => G(c, k).HasValue;
    }

    // A web node address: { id, dx, dy } with a node id and offsets inside the coordinate bound.
    private static bool At(JsonElement? v) =>
        v is { ValueKind: JsonValueKind.Object } a && J.OnlyKeys(a, AtKeys, "") is null
        && J.IsInt(J.Get(a, "id"), 1, Rs.NodeIdMax)
        && J.IsNum(J.Get(a, "dx"), Rs.CoordAbsMax) && J.IsNum(J.Get(a, "dy"), Rs.CoordAbsMax);

    /// <summary>One relay → client frame (already parsed, type known): its keys and values, and
    /// for <c>rs.env</c> the carried envelope as sent by <paramref name="peerRole"/> in one of
    /// <paramref name="versions"/>.</summary>
    public static Invalid? ServerFrame(JsonElement? frame, string peerRole, IReadOnlyList<int> versions)
    {
        // A non-object frame is reported as bad_frame with no field.
        if (frame is not { ValueKind: JsonValueKind.Object } f) return Bad("bad_frame");
        var type = J.Str(G(f, "type"));
        // An unknown or missing type gets an empty key set, which the check below reports under
        // the field "type".
        string[] allowed = type switch
        {
            "rs.joined" => ["type", "role", "peer", "version"],
            "rs.env" => ["type", "env"],
            "rs.peer" => ["type", "present"],
            "rs.ended" => ["type", "reason"],
            "rs.error" => ["type", "code", "kind", "seq", "message"],
            "rs.pong" => ["type", "ts"],
            "rs.lease" => ["type", "ttlMs"],
            _ => [],
        };
        // The key check runs before the value checks, so an unknown type is never value-checked.
        if (allowed.Length == 0) return Bad("bad_frame", "type");
        // Extra keys are reported with the field that OnlyKeys found.
        if (J.OnlyKeys(f, allowed, "") is { } keys) return Bad("bad_frame", keys.Field);
        // The default arm can only be rs.lease, since only seven types pass the key-set step.
        // rs.joined requires role; peer and version are optional, and a version must be at least 1
        // and listed in versions. An rs.env failure becomes "env" or "env." followed by the inner
        // field.
        var bad = type switch
        {
            "rs.joined" => !J.OneOf(G(f, "role"), Rs.Roles) ? "role"
                : Has("peer") && J.Bool(G(f, "peer")) is null ? "peer"
                : Has("version") && !(J.IsInt(G(f, "version"), 1, int.MaxValue) && versions.Contains(J.Int(G(f, "version")))) ? "version" : null,
            "rs.env" => Envelope(G(f, "env"), peerRole, versions) is { } e ? "env" + (e.Field is null ? "" : "." + e.Field) : null,
            "rs.peer" => J.Bool(G(f, "present")) is null ? "present" : null,
            "rs.ended" => Has("reason") && !J.OneOf(G(f, "reason"), Rs.EndReasons) ? "reason" : null,
            "rs.error" => !J.OneOf(G(f, "code"), Rs.WsErrors) ? "code"
                : Has("kind") && !J.OneOf(G(f, "kind"), Rs.Kinds) ? "kind"
                : Has("seq") && !J.IsInt(G(f, "seq"), 1, int.MaxValue) ? "seq"
                : Has("message") && !J.StrUnits(G(f, "message"), 0, 256) ? "message" : null,
            "rs.pong" => Has("ts") && !J.IsInt(G(f, "ts"), 0, MaxSafe) ? "ts" : null,
            _ => !J.IsInt(G(f, "ttlMs"), 1, int.MaxValue) ? "ttlMs" : null,
        };
        // The chosen field name becomes a bad_frame report; null means the frame is valid.
        return bad is null ? null : Bad("bad_frame", bad);

        // True when the key is present in the frame.
        bool Has(string k) => G(f, k).HasValue;
    }
}
