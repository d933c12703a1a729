namespace DravaTra.Controller;

/// <summary>How an order lifecycle step (reopen, cancel, close without payment, kitchen repeat) ended.</summary>
public enum LifecycleOutcome
{
    /// <summary>Saved on the server.</summary>
    Ok,

    /// <summary>Saved locally and queued for the server (no connection).</summary>
    OkOffline,

    /// <summary>Done on the devices (the kitchen has the repeat).</summary>
    Done,

    /// <summary>Queued in the journal; goes out when the connection is back.</summary>
    Queued,

    /// <summary>This step cannot run without a connection.</summary>
    NeedsNetwork,

    /// <summary>The request failed on the way (timeout, connection lost).</summary>
    NetworkFailed,

    /// <summary>A paid order cannot be reopened here.</summary>
    ReopenPaidBlocked,

    /// <summary>The server refused; the detail says why.</summary>
    Rejected,

    /// <summary>The change could not be saved.</summary>
    SaveFailed,

    /// <summary>The order's sums disagree with the shift's cash-up; nothing was sent.</summary>
    CashupMismatch,
}

/// <summary>The outcome of a lifecycle step with the server's or the device's detail, if any.</summary>
public sealed record LifecycleResult(LifecycleOutcome Outcome, string? Detail = null)
{
    /// <summary>The step went through (on the server, queued, or on the devices).</summary>
    public bool Ok => Outcome is LifecycleOutcome.Ok or LifecycleOutcome.OkOffline or LifecycleOutcome.Done or LifecycleOutcome.Queued;
}
