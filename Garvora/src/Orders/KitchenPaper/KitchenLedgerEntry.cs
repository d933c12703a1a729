namespace Garvora.Orders.KitchenPaper;

/// <summary>What a station has printed for an order: when it was last written, the printed lines, and the batch count.</summary>
public sealed record KitchenLedgerEntry(long AtMs, JsMap<KitchenLedgerLine> L, int N);
