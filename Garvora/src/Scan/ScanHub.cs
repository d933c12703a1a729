namespace Garvora.Scan;

/// <summary>
/// Routes scans to whoever claims them: the newest claim gets every scan until it is disposed,
/// then the one before it again. The same code repeated within the duplicate window is dropped
/// (a scanner that double-fires); a window of 0 keeps every scan.
/// </summary>
public sealed class ScanHub
{
    private readonly object _gate = new();
    private readonly List<ScanClaim> _claims = [];
    private readonly long _duplicateWindowMs;
    private (string Code, long At)? _last;

    public ScanHub(long duplicateWindowMs, string? deviceId)
    {
        _duplicateWindowMs = duplicateWindowMs;
        DeviceId = deviceId;
    }

    /// <summary>The till the scans are read on.</summary>
    public string? DeviceId { get; }

    /// <summary>The text field a scanner burst is typing into right now, if any.</summary>
    public object? ActiveInput { get; set; }

    /// <summary>Takes the scans until the returned handle is disposed.</summary>
    public IDisposable Claim(Action<ScanEvent> onScan)
    {
        var claim = new ScanClaim(this, onScan);
        lock (_gate) _claims.Add(claim);
        return claim;
    }

    /// <summary>Hands a scan to the newest claim; false when nobody took it (no claim, or a repeat).</summary>
    public bool Publish(ScanEvent scan) => Publish(scan, Environment.TickCount64);

    internal bool Publish(ScanEvent scan, long nowMs)
    {
        ScanClaim? top;
        lock (_gate)
        {
            if (_duplicateWindowMs > 0 && _last is { } last && last.Code == scan.Raw && nowMs - last.At < _duplicateWindowMs)
                return false;
            _last = (scan.Raw, nowMs);
            top = _claims.Count == 0 ? null : _claims[^1];
        }
        top?.OnScan(scan);
        return top is not null;
    }

    private sealed class ScanClaim(ScanHub hub, Action<ScanEvent> onScan) : IDisposable
    {
        public Action<ScanEvent> OnScan { get; } = onScan;

        public void Dispose()
        {
            lock (hub._gate) hub._claims.Remove(this);
        }
    }
}
