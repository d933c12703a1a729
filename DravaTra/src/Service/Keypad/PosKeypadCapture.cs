using System.Text;

namespace DravaTra.Service.Keypad;

/// <summary>
/// Listens for the trigger of a new binding. A key with Ctrl, Alt or the system key, or a key that types nothing
/// (F5, Enter…), is the trigger at once; typed characters gather until <see cref="Settle"/> (or Enter, as scanners
/// end their bursts): one character is a plain key, more are a macro.
/// </summary>
public sealed class PosKeypadCapture
{
    /// <summary>What a key did: the trigger when one was recognised, else null (keep listening).</summary>
    public readonly record struct Step(KeypadTrigger? Trigger);

    private readonly StringBuilder _typed = new();
    private KeypadStroke? _lastPrintable;
    private long? _lastCharAt;

    /// <summary>The longest pause inside one burst.</summary>
    public const int BurstGapMs = 400;

    public Step OnKey(KeypadStroke stroke, long timestampMs)
    {
        if (stroke.Code == "Enter" && _typed.Length > 0) return new(Settle());
        if (PosKeypadCodes.IsPrintable(stroke.Code) && !stroke.Ctrl && !stroke.Alt && !stroke.Win)
        {
            _lastPrintable = stroke;
            return new(null);
        }
        if (_typed.Length > 0) return new(null);
        return new(KeypadTrigger.Key(stroke));
    }

    /// <summary>Adds typed text; a pause longer than <see cref="BurstGapMs"/> starts a new burst.</summary>
    public void OnChar(string text, long timestampMs)
    {
        if (_lastCharAt is { } at && timestampMs - at > BurstGapMs) _typed.Clear();
        _lastCharAt = timestampMs;
        _typed.Append(text);
    }

    /// <summary>Ends a burst: the macro it typed, the single key it was, or null when nothing was typed.</summary>
    public KeypadTrigger? Settle()
    {
        var text = _typed.ToString();
        _typed.Clear();
        _lastCharAt = null;
        if (text.Length == 0) return null;
        if (text.Length == 1 && _lastPrintable is { } key) return KeypadTrigger.Key(key);
        return KeypadTrigger.Text(text);
    }
}
