namespace Garvora.Orders.Live;

/// <summary>Fixed marks of the receipt views.</summary>
public static class ReceiptsStrings
{
    /// <summary>Stands for a value the receipt does not have.</summary>
    public const string Dash = "—";
}
