namespace DravaTra.OrderLifecycle;

/// <summary>How putting an item on or off the stop list ended.</summary>
public enum PosStopWrite
{
    Saved,
    /// <summary>No connection: nothing was written.</summary>
    Offline,
    /// <summary>This storage (or a demo brand) takes no stop-list writes.</summary>
    Unsupported,
    /// <summary>The write was refused or failed.</summary>
    Failed,
}
