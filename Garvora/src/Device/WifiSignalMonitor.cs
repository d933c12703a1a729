using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvora.Device;

/// <summary>
/// Watches the Wi-Fi signal of this computer and keeps <see cref="Weak"/> up to date. The signal
/// is read every <c>period</c> (15 s by default) as a quality in percent: on Windows from
/// <c>netsh wlan show interfaces</c>, on Linux from <c>/proc/net/wireless</c>. A signal turns weak
/// below 40% and strong again from 50%, so a signal hovering at the edge does not flicker; no
/// Wi-Fi (a cable, or no adapter) is never weak.
/// </summary>
public sealed partial class WifiSignalMonitor(Func<int?>? readQuality, TimeSpan? period) : IDisposable
{
    private const int WeakBelow = 40;
    private const int StrongFrom = 50;

    private readonly Func<int?> _read = readQuality ?? ReadSystemQuality;
    private readonly TimeSpan _period = period ?? TimeSpan.FromSeconds(15);
    private Timer? _timer;
    private int _busy;

    /// <summary>True while the Wi-Fi signal is weak.</summary>
    public StateCell<bool> Weak { get; } = new(false);

    /// <summary>Starts the periodic reading (the first one at once); a second call does nothing.</summary>
    public void Start()
    {
        if (_timer is not null) return;
        _timer = new Timer(_ => Sample(), null, TimeSpan.Zero, _period);
    }

    private void Sample()
    {
        if (Interlocked.Exchange(ref _busy, 1) == 1) return;
        try
        {
            int? q;
            try { q = _read(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                q = null;
            }
            Weak.Value = q is { } v && (Weak.Value ? v < StrongFrom : v < WeakBelow);
        }
        finally { Volatile.Write(ref _busy, 0); }
    }

    /// <summary>The signal quality of the connected Wi-Fi adapter in percent; null when there is none.</summary>
    public static int? ReadSystemQuality()
    {
        if (OperatingSystem.IsWindows())
        {
            using var p = Process.Start(new ProcessStartInfo("netsh", "wlan show interfaces")
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true,
            });
            if (p is null) return null;
            var text = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(5000)) { p.Kill(); return null; }
            var m = NetshSignal().Match(text);
            return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : null;
        }
        const string proc = "/proc/net/wireless";
        if (!File.Exists(proc)) return null;
        // Header lines first, then "wlan0: 0000   54.  -56.  -256 ..." with the link quality out of 70.
        foreach (var line in File.ReadLines(proc).Skip(2))
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 2 && double.TryParse(parts[2].TrimEnd('.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var link))
                return (int)Math.Clamp(Math.Round(link * 100 / 70), 0, 100);
        }
        return null;
    }

    [GeneratedRegex(@"^\s*\S+\s*:\s*(\d{1,3})\s*%", RegexOptions.Multiline)]
    private static partial Regex NetshSignal();

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
