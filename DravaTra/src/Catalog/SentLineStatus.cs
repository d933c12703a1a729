namespace DravaTra.Catalog;

/// <summary>Where a line sent to the kitchen stands.</summary>
public enum SentLineStatus
{
    Sent,
    Preparing,
    Ready,
    Served,
    Cancelled,
}
