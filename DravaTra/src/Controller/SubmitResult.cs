namespace DravaTra.Controller;

/// <summary>What sending the ticket gave: the order id it was saved under (null: nothing saved) and whether it went to the offline queue.</summary>
public sealed record SubmitResult(string? OrderId, bool Offline)
{
    /// <summary>Nothing was sent.</summary>
    public static SubmitResult None { get; } = new(null, false);
}
