namespace DravaTra.App.Session;

using Garvora.Orders.KitchenPaper;

/// <summary>
/// Emitted after a kitchen paper pass completes (success or failure).
/// </summary>
public sealed record PosKitchenPaperSent(
    string StationId,
    string OpId,
    KitchenPendingBatch Batch,
    string Outcome);
