using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// A string-keyed map that enumerates in the order a JavaScript object does: array-index keys ("0", "17")
/// first in ascending number order, then the other keys in insertion order. Kitchen ledgers are shared with
/// the web register, so both sides must walk their lines in the same order.
/// </summary>
public sealed class JsMap<T> : IEnumerable<KeyValuePair<string, T>>
{
    private readonly Dictionary<string, T> _values = new(StringComparer.Ordinal);
    private readonly List<string> _keys = [];

    public int Count => _values.Count;

    public T this[string key]
    {
        get => _values[key];
        set
        {
            if (!_values.ContainsKey(key)) _keys.Add(key);
            _values[key] = value;
        }
    }

    /// <summary>Collection-initializer add; a repeated key replaces the value in place.</summary>
    public void Add(string key, T value) => this[key] = value;

    public bool TryGetValue(string key, [MaybeNullWhen(false)] out T value) => _values.TryGetValue(key, out value);

    public bool Remove(string key) => _values.Remove(key) && _keys.Remove(key);

    /// <summary>A shallow copy in the same order.</summary>
    public JsMap<T> Clone()
    {
        var copy = new JsMap<T>();
        foreach (var (k, v) in this) copy[k] = v;
        return copy;
    }

    public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
    {
        var index = _keys.Where(IsIndex).OrderBy(k => uint.Parse(k, CultureInfo.InvariantCulture));
        foreach (var k in index.Concat(_keys.Where(k => !IsIndex(k))).ToList())
            yield return new KeyValuePair<string, T>(k, _values[k]);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // A canonical array index: digits without a leading zero ("0" itself excepted), below 2^32 − 1.
    private static bool IsIndex(string k) =>
        k.Length is > 0 and <= 10 && k.All(char.IsAsciiDigit) && (k == "0" || k[0] != '0')
        && uint.TryParse(k, NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n < uint.MaxValue;
}
