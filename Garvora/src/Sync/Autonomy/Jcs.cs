/*
 * Turns a value into RFC 8785 canonical JSON bytes, the UTF-8 of the text CanonicalString builds.
 * Write walks the value recursively and picks a case by its runtime type. JSON nodes and elements
 * are first rebuilt by FromElement as dictionaries, lists, strings, longs and doubles. Map keys
 * are sorted ordinally, and every float, double or decimal goes through Number. A value of any
 * type no case matches throws ArgumentException, so no partial output is returned.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Sync.Autonomy;

/// <summary>
/// JSON Canonicalization Scheme (RFC 8785), the bytes signatures and hashes are made over:
/// object members sorted by their UTF-16 code units, no whitespace, strings with only the
/// mandatory escapes, numbers as ECMAScript prints them. Takes maps, lists, strings, booleans,
/// numbers, null and System.Text.Json nodes.
/// </summary>
public static class Jcs
{
    public static byte[] Canonical(object? value) => Encoding.UTF8.GetBytes(CanonicalString(value));

    public static string CanonicalString(object? value)
    {
        var sb = new StringBuilder();
        Write(sb, value);
        return sb.ToString();
    }

    private static void Write(StringBuilder sb, object? v)
    {
        switch (v)
        {
            case null: sb.Append("null"); break;
            case bool b: sb.Append(b ? "true" : "false"); break;
            case string s: Str(sb, s); break;
            case char c: Str(sb, c.ToString()); break;
            // Integers print with the invariant culture, so they never get group separators, and a
            // long keeps all its digits.
            case sbyte or byte or short or ushort or int or uint or long or ulong:
                sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
            case float f: sb.Append(Number(f)); break;
            case double d: sb.Append(Number(d)); break;
            // A decimal is turned into a double first, so digits beyond double precision are
            // rounded before Number prints it.
            case decimal m: sb.Append(Number((double)m)); break;
            // A node is serialized to an element, so both kinds share FromElement's conversion.
            case JsonNode n: Write(sb, FromElement(JsonSerializer.SerializeToElement(n))); break;
            case JsonElement e: Write(sb, FromElement(e)); break;
            case IDictionary map:
                sb.Append('{');
                var first = true;
                // Ordinal comparison orders by UTF-16 code units, so "B" (0x42) comes before "a"
                // (0x61).
                foreach (var key in map.Keys.Cast<object>().Select(k => k.ToString()!).OrderBy(k => k, StringComparer.Ordinal))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Str(sb, key);
                    sb.Append(':');
                    Write(sb, map[key]);
                }
                sb.Append('}');
                break;
            // Pair sequences that are not IDictionary become an ordinal dictionary first; a
            // repeated key makes ToDictionary throw ArgumentException.
            case IEnumerable<KeyValuePair<string, object?>> pairs: Write(sb, pairs.ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal)); break;
            // This comes after the string and map cases, so strings and dictionaries, which are
            // also enumerable, are never written as arrays.
            case IEnumerable list:
                sb.Append('[');
                var i = 0;
                foreach (var item in list)
                {
                    if (i++ > 0) sb.Append(',');
                    Write(sb, item);
                }
                sb.Append(']');
                break;
            default: throw new ArgumentException($"{v.GetType().Name} has no canonical JSON form");
        }
    }

    private static object? FromElement(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => FromElement(p.Value), StringComparer.Ordinal),
        JsonValueKind.Array => e.EnumerateArray().Select(FromElement).ToList(),
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt64(out var l) ? (object)l : e.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null,
    };

    private static void Str(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (var c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case < ' ': sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture)); break;
                default: sb.Append(c); break;
            }
        }
        sb.Append('"');
    }

    /// <summary>A double as ECMAScript's Number.prototype.toString prints it (shortest round-trip digits).</summary>
    internal static string Number(double d)
    {
        if (double.IsNaN(d) || double.IsInfinity(d)) throw new ArgumentException("NaN and infinity have no JSON form");
        // This also catches -0, which compares equal to 0 and so prints as "0".
        if (d == 0) return "0";
        // Shortest round-trip digits, read off the "R" form (which may carry an exponent).
        var shortest = Math.Abs(d).ToString("R", CultureInfo.InvariantCulture);
        var ePos = shortest.IndexOfAny(['E', 'e']);
        var mantissa = ePos < 0 ? shortest : shortest[..ePos];
        var exp10 = ePos < 0 ? 0 : int.Parse(shortest[(ePos + 1)..], CultureInfo.InvariantCulture);
        var dot = mantissa.IndexOf('.');
        var intPart = dot < 0 ? mantissa : mantissa[..dot];
        var frac = dot < 0 ? "" : mantissa[(dot + 1)..];
        var digits = (intPart + frac).TrimStart('0');
        var leadingZeros = (intPart + frac).Length - digits.Length;
        digits = digits.TrimEnd('0');
        // n: the decimal point sits after n digits (ECMAScript's notation).
        var n = intPart.Length - leadingZeros + exp10;
        var k = digits.Length;
        string s;
        // For 0.00012, "R" gives intPart "0" and frac "00012", so digits is "12", leadingZeros 4,
        // n = 1 - 4 = -3 and k = 2; the third branch then prints "0.00012".
        if (k <= n && n <= 21) s = digits + new string('0', n - k);
        else if (0 < n && n <= 21) s = digits[..n] + "." + digits[n..];
        else if (-6 < n && n <= 0) s = "0." + new string('0', -n) + digits;
        else
        {
            // e is the exponent with one digit before the point. For 1.5E+22, n is 23 and e is 22,
            // giving "1.5e+22". For 1E-07, n is -6 and e is -7, giving "1e-7".
            var e = n - 1;
            s = digits[..1] + (k > 1 ? "." + digits[1..] : "") + "e" + (e >= 0 ? "+" : "-") + Math.Abs(e).ToString(CultureInfo.InvariantCulture);
        }
        // The digits came from Math.Abs(d), so the sign is added back only here.
        return d < 0 ? "-" + s : s;
    }
}
