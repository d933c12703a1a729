namespace Garvora.Sync.Autonomy;

/// <summary>Where device keys live, by name; the private half never leaves the store.</summary>
public interface IStationKeyStore
{
    /// <summary>The key stored under <paramref name="name"/>; null when there is none.</summary>
    IStationKey? Open(string name);

    /// <summary>Makes a new key under <paramref name="name"/>, replacing any earlier one.</summary>
    IStationKey Create(string name);
}
