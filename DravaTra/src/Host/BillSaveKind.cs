namespace DravaTra.Host;

/// <summary>How a bill save ended: saved as an open bill, sent to the kitchen, queued for sending, or failed.</summary>
public enum BillSaveKind
{
    Saved,
    SentToKitchen,
    Queued,
    Failed,
}
