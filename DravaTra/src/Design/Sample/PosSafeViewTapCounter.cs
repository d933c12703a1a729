using DravaTra.Design.Session;

namespace DravaTra.Design.Sample;

/// <summary>
/// Counts taps on the version line that toggle the safe view: <see cref="Needed"/> taps, each within
/// <see cref="Gap"/> of the one before; a longer pause starts over.
/// </summary>
public sealed class PosSafeViewTapCounter(TimeProvider? time = null)
{
    public const int Needed = 7;

    /// <summary>From this many taps on, the taps left are told.</summary>
    public const int HintFrom = 3;

    public static readonly TimeSpan Gap = TimeSpan.FromSeconds(2);

    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private int _count;
    private DateTimeOffset _last;

    public PosSafeViewTap Tap()
    {
        var now = _time.GetUtcNow();
        _count = _count > 0 && now - _last <= Gap ? _count + 1 : 1;
        _last = now;
        if (_count >= Needed)
        {
            _count = 0;
            return new PosSafeViewTap(true, 0);
        }
        return new PosSafeViewTap(false, _count >= HintFrom ? Needed - _count : null);
    }
}
