namespace DravaTra.App.Ui;

/// <summary>
/// The stop-list sheet's state: whether it is open, the item whose stop write is running (one at a time)
/// and the last write's error, shown in the sheet while it is open. A default value is a closed sheet.
/// </summary>
public readonly record struct PosStopListUi(bool Open, string? BusyItemId, string? Error)
{
    /// <summary>The sheet opens without an old error; a write still running stays busy.</summary>
    public PosStopListUi Opened() => this with { Open = true, Error = null };

    /// <summary>The sheet closes; its error goes with it.</summary>
    public PosStopListUi Closed() => this with { Open = false, Error = null };

    /// <summary>A write for <paramref name="itemId"/> starts; the previous error is cleared.</summary>
    public PosStopListUi Started(string itemId) => this with { BusyItemId = itemId, Error = null };

    /// <summary>
    /// A write ends with <paramref name="error"/> (null on success). An open sheet shows the error itself;
    /// a closed one cannot, so the error comes back as the toast to show instead.
    /// </summary>
    public (PosStopListUi Ui, string? Toast) Finished(string? error) =>
        (this with { BusyItemId = null, Error = Open ? error : null }, Open ? null : error);
}
