namespace DravaTra.Controller;

/// <summary>The receipt of a folio settlement: whether it was recorded, its id when it came back, and whether it still waits in the queue.</summary>
public sealed record FolioReceiptOutcome(bool Recorded, string? ReceiptId, bool Pending);
