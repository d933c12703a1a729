/*
 * Exception-free readers over JsonElement for contract validation. Typed getters return null, 0 or
 * -1 for a missing or wrong kind of value. Predicates build on those getters, OnlyKeys reports the
 * first unknown field, and Utf8Bytes measures encoded size.
 */
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

namespace Garvora.RemoteSession.Contract;

// Tiny JsonElement accessors (no reflection; AOT-safe for net10).
public static class J
{
    public static System.Text.Json.JsonElement? Get(JsonElement? o, string key)
    {
        // Null when o is not an object or lacks the key.
        return o is { ValueKind: JsonValueKind.Object } e && e.TryGetProperty(key, out var v) ? v : null;
    }

    public static bool IsObj(JsonElement? v)
    {
        return v is { ValueKind: JsonValueKind.Object };
    }

    public static double? Num(JsonElement? v)
    {
        // NaN and infinities are treated as absent.
        if (v is { ValueKind: JsonValueKind.Number } e && e.TryGetDouble(out var d) && double.IsFinite(d))
        {
            return d;
        }

        return null;
    }

    public static bool IsInt(JsonElement? v, double min, double max)
    {
        var n = Num(v);
        // Integer means no fractional part, and both bounds are inclusive: 3.0 passes, 3.5 fails.
        return n is not null && n == Math.Floor(n.Value) && n >= min && n <= max;
    }

    public static bool IsNum(JsonElement? v, double absMax)
    {
        var n = Num(v);
        return n is not null && Math.Abs(n.Value) <= absMax;
    }

    public static string? Str(JsonElement? v)
    {
        return v is { ValueKind: JsonValueKind.String } e ? e.GetString() : null;
    }

    public static bool? Bool(JsonElement? v)
    {
        return v?.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };
    }

    public static bool OneOf(JsonElement? v, IReadOnlyList<string> list)
    {
        var s = Str(v);
        return s is not null && list.Contains(s);
    }

    public static bool StrUnits(JsonElement? v, int min, int max)
    {
        var s = Str(v);
        // Length counts UTF-16 code units, so one character written as a surrogate pair counts as
        // 2.
        return s is not null && s.Length >= min && s.Length <= max;
    }

    public static bool Matches(JsonElement? v, Regex re)
    {
        var s = Str(v);
        return s is not null && re.IsMatch(s);
    }

    // Report the FIRST unknown own key in Ordinal order (TS semantics).
    public static Invalid? OnlyKeys(JsonElement o, IReadOnlyCollection<string> allowed, string prefix)
    {
        // Keys are sorted ordinally before checking, so uppercase sorts first: with "b" and "A"
        // both unknown, prefix plus "A" is reported.
        var names = new List<string>();
        foreach (var p in o.EnumerateObject())
        {
            names.Add(p.Name);
        }

        names.Sort(StringComparer.Ordinal);
        foreach (var k in names)
        {
            if (!allowed.Contains(k))
            {
                return new Invalid("unknown_field", prefix + k);
            }
        }

        return null;
    }

    public static long Long(JsonElement? v)
    {
        // The cast truncates toward zero, and a missing value gives 0, the same as a real 0.
        return Num(v) is { } d ? (long)d : 0;
    }

    public static int Int(JsonElement? v)
    {
        return Num(v) is { } d ? (int)d : 0;
    }

    public static double Dbl(JsonElement? v)
    {
        return Num(v) ?? 0;
    }

    public static int ArrLen(JsonElement? v)
    {
        // -1 marks a non-array, so it differs from an empty array's 0.
        return v is { ValueKind: JsonValueKind.Array } e ? e.GetArrayLength() : -1;
    }

    // UTF-8 encoded byte length of a TS-string (lone surrogates count as 3
    // bytes each: Encoding.UTF8.GetByteCount maps them to U+FFFD = 3 bytes,
    // the same).
    public static int Utf8Bytes(string s)
    {
        // Example: "aé" followed by one surrogate-pair emoji gives 1 + 2 + 4 = 7. A lone surrogate
        // falls to the 3-byte branch.
        var n = 0;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c < 0x80)
            {
                n++;
            }
            else if (c < 0x800)
            {
                n += 2;
            }
            else if (c >= 0xD800 && c <= 0xDBFF && i + 1 < s.Length && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF)
            {
                n += 4;
                i++;
            }
            else
            {
                n += 3;
            }
        }

        return n;
    }
}
