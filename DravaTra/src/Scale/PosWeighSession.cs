namespace DravaTra.Scale;

/// <summary>
/// The weigh sheet's reading of the scale over time (clock in milliseconds, monotonic). A weight counts as stable
/// when the scale says so and it stayed within <see cref="ToleranceGrams"/> for <see cref="SettleMs"/>; a reading
/// older than <see cref="FreshMs"/> no longer counts. With auto-confirm on, a stable non-zero weight that stays put
/// for <see cref="AutoDelayMs"/> confirms by itself, unless the cashier has started typing a weight.
/// </summary>
public sealed class PosWeighSession
{
    public const int ToleranceGrams = 2;
    public const long SettleMs = 500;
    public const long FreshMs = 1500;
    public const long AutoDelayMs = 800;

    private int _grams;
    private bool _scaleStable;
    private long _readAt = long.MinValue;
    private long _settledSince;
    private int _settledGrams;
    private ScaleRead? _last;
    private ScaleLink? _roster;
    private int _misses;

    /// <summary>Auto-confirm of a stable weight.</summary>
    public bool Auto { get; set; }

    /// <summary>The cashier touched the manual entry: the scale no longer confirms by itself.</summary>
    public bool ManualTouched { get; set; }

    public void OnRead(ScaleRead read, long now)
    {
        _last = read;
        if (read is not ScaleRead.Weight w) { _misses++; return; }
        _misses = 0;
        if (Math.Abs(w.Grams - _settledGrams) > ToleranceGrams || _readAt == long.MinValue || now - _readAt > FreshMs)
        {
            _settledGrams = w.Grams;
            _settledSince = now;
        }
        _grams = w.Grams;
        _scaleStable = w.Stable;
        _readAt = now;
    }

    /// <summary>What the bridge's roster says of the scale; null when it could not be read.</summary>
    public void OnRoster(ScaleLink? link) => _roster = link;

    public ScaleLink Link(long now) => _last switch
    {
        ScaleRead.Weight when Fresh(now) => ScaleLink.Connected,
        ScaleRead.NoBridge or ScaleRead.NoScale => ScaleLink.NoScale,
        _ when _roster == ScaleLink.NoScale => ScaleLink.NoScale,
        null => ScaleLink.Waiting,
        _ => _roster ?? ScaleLink.Waiting,
    };

    /// <summary>The current weight in grams; 0 when there is no fresh reading.</summary>
    public int Grams(long now) => Fresh(now) ? _grams : 0;

    public bool Stable(long now) => Fresh(now) && _scaleStable && now - _settledSince >= SettleMs;

    public bool CanConfirm(long now) => Stable(now) && _grams > 0;

    /// <summary>The approved weight in kilograms, or null when the scale is not settled on a weight.</summary>
    public double? ConfirmKg(long now) => CanConfirm(now) ? _grams / 1000.0 : null;

    /// <summary>Auto-confirm is about to fire: the sheet says so.</summary>
    public bool AutoArmed(long now) => Auto && !ManualTouched && CanConfirm(now);

    /// <summary>The weight to confirm by itself now, in kilograms; null while not due.</summary>
    public double? AutoDue(long now) => AutoArmed(now) && now - _settledSince >= SettleMs + AutoDelayMs ? _grams / 1000.0 : null;

    /// <summary>The wait before the next poll: fast while a scale answers, slower after misses.</summary>
    public int NextPollMs() => _misses switch { 0 => 200, < 5 => 500, _ => 2000 };

    private bool Fresh(long now) => _readAt != long.MinValue && now - _readAt <= FreshMs;
}
