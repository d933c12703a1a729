using System.Net.NetworkInformation;
using Garvora.Device;
using Garvora.Sync;

namespace Garvora.Orders.Signals;

/// <summary>
/// Whether the register has a network, as a cell the session watches: the given signals, or the operating
/// system's network availability when none are given. Reads online until <see cref="Start"/> has looked.
/// </summary>
public sealed class PosNetworkMonitor(INetworkSignals? signals) : IDisposable
{
    private int _started;

    public StateCell<bool> Online { get; } = new(true);

    public bool IsOnline() => Online.Value;

    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) != 0) return;
        if (signals is not null) signals.Changed += OnSignals;
        else NetworkChange.NetworkAvailabilityChanged += OnSystem;
        Online.Value = Now();
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _started, 2) != 1) return;
        if (signals is not null) signals.Changed -= OnSignals;
        else NetworkChange.NetworkAvailabilityChanged -= OnSystem;
    }

    private bool Now() => signals?.IsAvailable ?? NetworkInterface.GetIsNetworkAvailable();

    private void OnSignals() => Online.Value = signals!.IsAvailable;

    private void OnSystem(object? sender, NetworkAvailabilityEventArgs e) => Online.Value = e.IsAvailable;
}
