namespace Garvora.Sync;

/// <summary>Whether the network is up, and a signal when that changes.</summary>
public interface INetworkSignals
{
    bool IsAvailable { get; }

    event Action? Changed;
}
