using System.Net.NetworkInformation;

namespace Garvora.Core.Cache;

/// <summary>The operating system's network availability, read on demand and relayed as an event.</summary>
public sealed class SystemNetworkSignals
{
    public static SystemNetworkSignals Instance { get; } = new();

    private SystemNetworkSignals()
    {
        NetworkChange.NetworkAvailabilityChanged += (_, e) => NetworkAvailabilityChanged?.Invoke(e.IsAvailable);
    }

    /// <summary>True when any network interface other than loopback is up.</summary>
    public bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();

    public event Action<bool>? NetworkAvailabilityChanged;
}
