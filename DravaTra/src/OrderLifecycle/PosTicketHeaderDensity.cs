namespace DravaTra.OrderLifecycle;

/// <summary>How tightly the ticket header packs: roomy, normal, or high (one row, short labels).</summary>
public enum PosTicketHeaderDensity
{
    Low,
    Normal,
    High,
}
