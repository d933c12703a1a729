namespace DravaTra.Service.Keypad;

/// <summary>Finds the binding a key press or a keypad's text burst sets off; bindings the register cannot run are left out.</summary>
public sealed class PosKeypadMatcher
{
    private readonly Dictionary<KeypadStroke, KeypadBinding> _keys = [];
    private readonly Dictionary<string, KeypadBinding> _macros = new(StringComparer.Ordinal);

    public PosKeypadMatcher(IReadOnlyList<KeypadBinding> bindings)
    {
        foreach (var b in bindings.Where(PosKeypad.Runs))
        {
            if (b.Trigger.Stroke is { } s) _keys[s] = b;
            else if (Clean(b.Trigger.Macro) is { Length: > 0 } m) _macros[m] = b;
        }
    }

    public bool IsEmpty => _keys.Count == 0 && _macros.Count == 0;

    public bool HasMacros => _macros.Count > 0;

    public KeypadBinding? Key(KeypadStroke stroke) => _keys.GetValueOrDefault(stroke);

    /// <summary>
    /// The macro binding whose text the burst typed; only a burst no slower than <paramref name="maxGapLimitMs"/>
    /// between characters counts, since a person typing the same text by hand is not a keypad.
    /// </summary>
    public KeypadBinding? Macro(string raw, double maxGapMs, double maxGapLimitMs) =>
        maxGapMs <= maxGapLimitMs && Clean(raw) is { Length: > 0 } text ? _macros.GetValueOrDefault(text) : null;

    private static string? Clean(string? s) => s?.Trim('\r', '\n', '\t');
}
