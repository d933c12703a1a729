using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DravaTra.Paper;

/// <summary>
/// JavaScript-parity helpers over JSON nodes. Each helper reports true JS
/// <em>presence</em> (a key holding <c>null</c>, <c>""</c> or the empty
/// array counts as present everywhere), the one distinction
/// <c>System.Text.Json</c> metadata collapses.
/// </summary>
internal static partial class Js
{
    /// <summary>A plain JSON object, or <c>null</c> for anything else (a JS
    /// map, in source order).</summary>
    public static JsonObject? Rec(JsonNode? v) => v as JsonObject;

    /// <summary><c>o[key]</c> — <c>null</c> when the object or the key is
    /// absent.</summary>
    public static JsonNode? At(JsonObject? o, string key)
    {
        return o is not null && o.TryGetPropertyValue(key, out var v) ? v : null;
    }

    // ---- presence-level value helpers ----

    /// <summary>A JSON number as a double; when it cannot be read directly,
    /// its JSON text is parsed invariantly.</summary>
    private static double NumberOf(JsonValue v)
    {
        // When the node cannot be read as a double directly, its JSON text is reparsed, and the
        // invariant culture keeps "." as the decimal separator under any current culture.
        if (v.TryGetValue<double>(out var d)) return d;
        var text = v.ToJsonString();
        return double.Parse(
            text,
            NumberStyles.Float,
            CultureInfo.InvariantCulture);
    }

    /// <summary>The raw string of a JSON string node, or <c>null</c>
    /// otherwise.</summary>
    public static string? RawString(JsonNode? v)
    {
        // The kind check comes first so a number or boolean yields null instead of making
        // GetValue<string> throw.
        return v is JsonValue val && val.GetValueKind() == JsonValueKind.String
            ? val.GetValue<string>()
            : null;
    }

    /// <summary>Strict boolean-true test.</summary>
    public static bool IsTrue(JsonNode? v)
    {
        return v is JsonValue val && val.GetValueKind() == JsonValueKind.True;
    }

    /// <summary>Strict boolean-false test.</summary>
    public static bool IsFalse(JsonNode? v)
    {
        return v is JsonValue val && val.GetValueKind() == JsonValueKind.False;
    }

    /// <summary>JS <c>String(n)</c> for a REAL number, used for item names:
    /// exact integral values print without a fraction (1E+21 and above switch
    /// to exponent form in JS, not reproduced), everything else <c>
    /// Number.prototype.toString()</c> 's shortest round-trip.</summary>
    public static string NumString(double n)
    {
        // This also catches -0, which JS String prints as "0" while "R" would print "-0".
        if (n == 0) return "0";
        // F0 keeps large integers in plain digits: 1e20 prints as 100000000000000000000, where "R"
        // would give 1E+20.
        if (n % 1 == 0 && Math.Abs(n) < 1e21)
            return n.ToString(
                "F0",
                CultureInfo.InvariantCulture);
        return n.ToString(
            "R",
            CultureInfo.InvariantCulture);
    }

    /// <summary><c>_stringOf(v)</c> — the printable rendering of a value:
    /// trimmed-non-empty strings, finite numbers, or <c>null</c> (boolean,
    /// array, blank, absent).</summary>
    public static string? Str(JsonNode? v)
    {
        if (v is not JsonValue val) return null;
        switch (val.GetValueKind())
        {
            case JsonValueKind.String:
            {
                var raw = val.GetValue<string>().Trim();
                return raw.Length > 0 ? raw : null;
            }
            case JsonValueKind.Number:
            {
                var d = NumberOf(val);
                return double.IsFinite(d) ? NumString(d) : null;
            }
            default:
                return null;
        }
    }

    /// <summary><c>_lower(v)</c> — the renderer's
    /// <c>String(v).trim().toLowerCase()</c> over a string node.</summary>
    public static string Lower(JsonNode? v)
    {
        var raw = RawString(v);
        return raw is null
            ? ""
            : raw.Trim().ToLowerInvariant();
    }

    /// <summary>One JS <c>Number(String)</c> conversion after trimming:
    /// blank → 0, the JS spellings of infinity are NaN, anything else
    /// non-finite too.</summary>
    private static double? ParseNumber(string s)
    {
        var raw = s.Trim();
        // Blank gives 0, as JS Number("") does; Finite filters blanks out before calling, Number
        // does not.
        if (raw.Length == 0) return 0.0;
        // These spellings are refused before parsing, and the IsFinite test below turns a parsed
        // "NaN" into null as well.
        if (raw == "Infinity" || raw == "+Infinity" || raw == "-Infinity")
            return null;
        if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var r)
            || !double.IsFinite(r))
            return null;
        return r;
    }

    /// <summary><c>_parseNum(v)</c> — number / finite string as a double,
    /// nothing otherwise (NaN-safe).</summary>
    public static double? Finite(JsonNode? v)
    {
        if (v is not JsonValue val) return null;
        switch (val.GetValueKind())
        {
            case JsonValueKind.Number:
            {
                var d = NumberOf(val);
                return double.IsFinite(d) ? d : null;
            }
            case JsonValueKind.String:
            {
                var raw = val.GetValue<string>();
                // A blank string is refused here because ParseNumber alone would turn it into 0.
                return raw.Trim().Length != 0 ? ParseNumber(raw) : null;
            }
            default:
                return null;
        }
    }

    /// <summary><c>_numberOfNode(v)</c> — a JS <c>Number(value)</c>
    /// conversion over a node: absent = NaN (so the missing-number defaults
    /// still apply), <c>null</c> = 0, numbers pass, strings trim then parse
    /// the JS way (blank → 0; NaN for <c>Infinity</c> and the rest),
    /// booleans 1/0, everything else (arrays, objects) NaN — meeting
    /// JavaScript's own arithmetic traps: <c>null * x</c> is 0 but
    /// <c>true * x</c> is x and <c>[] * x</c> NaN.</summary>
    public static double Number(JsonNode? v, bool present)
    {
        // Absent must stay distinct from JSON null: absent gives NaN so callers' missing-number
        // defaults still apply, while null gives 0.
        if (!present) return double.NaN;
        // A JSON null arrives here as a C# null node.
        if (v is null) return 0;
        if (v is not JsonValue val) return double.NaN;
        switch (val.GetValueKind())
        {
            case JsonValueKind.Number:
                return NumberOf(val);
            case JsonValueKind.String:
                return ParseNumber(val.GetValue<string>()) ?? double.NaN;
            case JsonValueKind.True:
                return 1;
            case JsonValueKind.False:
                return 0;
            default:
                return double.NaN;
        }
    }

    /// <summary>Key-lookup convenience: absent → NaN.</summary>
    public static double Number(JsonObject? o, string key)
    {
        return o is not null && o.TryGetPropertyValue(key, out var v)
            ? Number(v, true)
            : double.NaN;
    }

    /// <summary>0 for a non-finite number (the JS
    /// <c>NaN &gt;&gt; 0 === 0</c>).</summary>
    public static double Num(JsonObject? o, string key)
    {
        var d = Number(o, key);
        // Absent, "abc" and "NaN" all give 0 here, and "" also gives 0 through ParseNumber's blank
        // rule.
        return double.IsFinite(d) ? d : 0;
    }

    /// <summary>JS <c>Math.round</c> for a finite value: ties round toward
    /// positive infinity (-2.5 → -2, 2.5 → 3).</summary>
    public static double Round(double x)
    {
        // Ties go up: -2.5 + 0.5 floors to -2 and 2.5 + 0.5 floors to 3, unlike Math.Round's
        // default to-even rounding.
        return Math.Floor(x + 0.5);
    }

    /// <summary>A finite number or numeric string rounded the
    /// <c>Math.round</c> way to a whole number; <c>null</c> when the value is
    /// not a finite number.</summary>
    public static long? IntOrNull(JsonNode? v)
    {
        var n = Finite(v);
        return n.HasValue
            ? (long)Round(n.Value)
            : null;
    }

    /// <summary>The renderer's <c>_isTruthy(node)</c>: null/false/""/0/NaN
    /// are false, objects and arrays always true.</summary>
    public static bool Truthy(JsonNode? v)
    {
        // A null node is JSON null, which is falsy in JS.
        if (v is null) return false;
        if (v is not JsonValue val) return true;
        switch (val.GetValueKind())
        {
            case JsonValueKind.Undefined:
            case JsonValueKind.False:
            case JsonValueKind.Null:
                return false;
            case JsonValueKind.String:
                // There is no trim, matching JS, so " " is truthy even though Str treats it as
                // blank.
                return val.GetValue<string>().Length > 0;
            case JsonValueKind.Number:
            {
                var d = NumberOf(val);
                // d != 0 also covers -0, which is falsy in JS.
                return d != 0 && !double.IsNaN(d);
            }
            default:
                return true;
        }
    }

    // ---- array-index-like key handling ----

    [GeneratedRegex(@"^(0|[1-9][0-9]*)$")]
    private static partial Regex IndexKey();

    /// <summary>An object's entries in spec <c>OrdinaryOwnPropertyKeys</c>
    /// order: keys that are canonical decimal indices (in 0 to 2³²−2) ascend
    /// numerically FIRST, then the other keys in source order.</summary>
    public static IEnumerable<KeyValuePair<string, JsonNode?>> Entries(JsonObject o)
    {
        var indexed = new List<(uint, KeyValuePair<string, JsonNode?>)>();
        var plain = new List<KeyValuePair<string, JsonNode?>>();
        foreach (var kv in o)
        {
            // The regex rejects leading zeros and signs, so "01" and "+1" stay plain keys.
            // uint.TryParse drops values past 2³²−1, and the bound also excludes 4294967295, which
            // is not an array index.
            if (IndexKey().IsMatch(kv.Key)
                && uint.TryParse(kv.Key, NumberStyles.None, CultureInfo.InvariantCulture, out var n)
                && n < uint.MaxValue)
            {
                indexed.Add((n, kv));
            }
            else
            {
                plain.Add(kv);
            }
        }
        // OrderBy is a stable sort and plain is appended as collected, so non-index keys keep
        // their source order behind the numeric ones.
        return indexed
            .OrderBy(static x => x.Item1)
            .Select(static x => x.Item2)
            .Concat(plain);
    }

    // ---- ISO dates ----

    /// <summary>The strict ISO timestamp shape:
    /// <c>YYYY-MM-DDTHH:mm[:ss[.SSS…]](Z|±HH:mm)</c>.</summary>
    [GeneratedRegex(
        @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}(:\d{2}(\.\d+)?)?(Z|[+-]\d{2}:\d{2})$")]
    public static partial Regex IsoRe();

    /// <summary><c>_parseDate(node)</c>. null for blank; null too for a
    /// string that does not parse as a date (invariant culture, UTC when no
    /// offset is given).</summary>
    public static DateTimeOffset? ParseDate(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // AssumeUniversal reads a string without an offset as UTC rather than the machine's local
        // time.
        return DateTimeOffset.TryParse(
            s.Trim(),
            CultureInfo.InvariantCulture,
            DateTimeStyles.AllowLeadingWhite
            | DateTimeStyles.AllowTrailingWhite
            | DateTimeStyles.AllowInnerWhite
            | DateTimeStyles.AssumeUniversal,
            out var d)
            ? d
            : null;
    }

    /// <summary><c>.toISOString()</c> — UTC, millisecond precision, literal
    /// <c>Z</c>.</summary>
    public static string IsoString(DateTimeOffset d) =>
        d.UtcDateTime.ToString(
            "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
            CultureInfo.InvariantCulture);

    // ---- time zones ----

    /// <summary>The time zone for an id: the local zone for a blank id;
    /// null (with <paramref name="ok"/> false) for an unknown or invalid
    /// zone id.</summary>
    public static TimeZoneInfo? Zone(string? tz, out bool ok)
    {
        ok = true;
        // Only null or "" selects the local zone; a whitespace id still goes to the lookup.
        if (string.IsNullOrEmpty(tz)) return TimeZoneInfo.Local;
        try
        {
            // Only a zone that is not found or invalid is caught and reported through ok. Any
            // other exception from the lookup propagates.
            return TimeZoneInfo.FindSystemTimeZoneById(tz);
        }
        catch (Exception ex)
            when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            ok = false;
            return null;
        }
    }
}
