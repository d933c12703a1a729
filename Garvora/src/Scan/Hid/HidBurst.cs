namespace Garvora.Scan.Hid;

/// <summary>
/// The characters typed since the last reset, with their times, to tell a scanner from a person: a
/// scanner types a whole code with only a few milliseconds between keys.
/// </summary>
public sealed class HidBurst
{
    /// <summary>Shortest code taken as a scan.</summary>
    public const int MinLength = 4;
    /// <summary>Longest pause between two keys of one scan.</summary>
    public const double MaxGapMs = 50;

    private readonly List<(char Key, long At)> _keys = [];

    /// <summary>The characters typed so far.</summary>
    public string Text => new(_keys.Select(k => k.Key).ToArray());

    public int Count => _keys.Count;

    /// <summary>Adds a typed character; a pause longer than <see cref="MaxGapMs"/> starts a new burst.</summary>
    public void Add(char key, long atMs)
    {
        if (char.IsControl(key)) return;
        if (_keys.Count > 0 && atMs - _keys[^1].At > MaxGapMs) _keys.Clear();
        _keys.Add((key, atMs));
    }

    /// <summary>Forgets the typed characters.</summary>
    public void Reset() => _keys.Clear();

    /// <summary>Key timing of the burst.</summary>
    public HidTiming Timing()
    {
        double gap = 0;
        for (var i = 1; i < _keys.Count; i++) gap = Math.Max(gap, _keys[i].At - _keys[i - 1].At);
        return new HidTiming(_keys.Count, _keys.Count == 0 ? 0 : _keys[^1].At - _keys[0].At, gap);
    }

    /// <summary>Whether what was typed reads as a scan ending at <paramref name="nowMs"/> (the terminating key).</summary>
    public bool IsScan(long nowMs) =>
        _keys.Count >= MinLength && nowMs - _keys[^1].At <= MaxGapMs * 2 && Timing().MaxGapMs <= MaxGapMs;

    /// <summary>The scan the burst makes, or null when it is not one. The burst is reset either way.</summary>
    public ScanEvent? Complete(long nowMs, ScanSource source, object? target)
    {
        var scan = IsScan(nowMs) ? new ScanEvent { Raw = Text, Source = source, Via = "hid", HidTiming = Timing(), Target = target } : null;
        Reset();
        return scan;
    }
}
