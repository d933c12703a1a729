namespace Garvora.Core.Models;

/// <summary>
/// Quantity typed as digits before a command: digits typed within <see cref="RunMs"/> of each other
/// stack into one number (up to three digits); a pause starts a new number, and a number older than
/// the pause has lapsed.
/// </summary>
public sealed class PosQtyEntry
{
    public const long RunMs = 1500;
    private int _value;
    private long _lastMs;

    public void Digit(int digit, long nowMs)
    {
        if (digit is < 0 or > 9) return;
        _value = _value > 0 && nowMs - _lastMs <= RunMs && _value < 100 ? _value * 10 + digit : digit;
        _lastMs = nowMs;
    }

    /// <summary>The stacked quantity, once; null when none is pending, it lapsed, or it is zero.</summary>
    public int? Take(long nowMs)
    {
        int v = _value;
        bool live = nowMs - _lastMs <= RunMs;
        Reset();
        return v > 0 && live ? v : null;
    }

    public void Reset() => _value = 0;
}
