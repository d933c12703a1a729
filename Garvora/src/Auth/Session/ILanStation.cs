using Garvora.Sync.Autonomy;

namespace Garvora.Auth.Session;

/// <summary>This register's station as the location's LAN needs it: whether it is provisioned, and its device key that signs what it sends to peers.</summary>
public interface ILanStation
{
    bool Provisioned { get; }

    /// <summary>The device key; null while the station has none.</summary>
    IStationKey? DeviceKey();
}
