namespace DravaTra.OrderLifecycle;

/// <summary>Order status words as the register compares them.</summary>
public static class OrderStatuses
{
    /// <summary>
    /// The status trimmed and lower-cased, with the spellings the backends use folded into one word
    /// ("canceled" → "cancelled", "complete"/"done" → "completed"); blank gives "".
    /// </summary>
    public static string Normalize(string? status) => (status ?? "").Trim().ToLowerInvariant() switch
    {
        "canceled" or "cancel" => "cancelled",
        "complete" or "done" => "completed",
        var s => s,
    };
}
