namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// A batch to print at a station: its id and number, the lines to print, the voids, and the ledger as it will
/// read once the batch is printed (<see cref="Next"/>).
/// </summary>
public sealed record KitchenPendingBatch(
    string BatchId, int BatchNo, IReadOnlyList<KitchenTicketLine> Lines, IReadOnlyList<KitchenTicketLine> Voids,
    JsMap<KitchenLedgerLine> Next);
