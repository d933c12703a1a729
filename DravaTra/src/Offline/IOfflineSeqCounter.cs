namespace DravaTra.Offline;

/// <summary>The next number of this device's offline sequence (kept across restarts).</summary>
public interface IOfflineSeqCounter
{
    Task<int> NextAsync();
}
