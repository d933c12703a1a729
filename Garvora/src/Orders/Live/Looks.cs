namespace Garvora.Orders.Live;

/// <summary>What a searched text looks like.</summary>
public static class Looks
{
    /// <summary>A whole UUID (32 hex digits, with or without the dashes or braces): an order or receipt id rather than a number.</summary>
    public static bool AbUuid(string? text) =>
        Guid.TryParseExact((text ?? "").Trim(), "D", out _) || Guid.TryParseExact((text ?? "").Trim(), "N", out _)
        || Guid.TryParseExact((text ?? "").Trim(), "B", out _);
}
