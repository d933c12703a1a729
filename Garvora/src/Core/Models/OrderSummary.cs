namespace Garvora.Core.Models;

/// <summary>An order in the owner's orders aggregate (the live list): the summary fields without the full lines.</summary>
public sealed record OrderSummary
{
    /// <summary>Fields the model does not know, kept and written back unchanged (as <see cref="WireModel"/> does).</summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? UnknownFields { get; set; }
    public string OrderId { get; init; } = "";
    public int OrderNumber { get; init; }
    public string LocationId { get; init; } = "";
    /// <summary><c>dine-in</c>, <c>pickup</c>, <c>delivery</c>, ...</summary>
    public string? OrderType { get; init; }
    public string? Status { get; init; }
    public string? Source { get; init; }
    public string? PaymentMethod { get; init; }
    public string? PaymentStatus { get; init; }
    public double TotalAmount { get; init; }
    public string? CustomerName { get; init; }
    public string? TabName { get; init; }
    public string? QrCode { get; init; }
    /// <summary>The QR table's comment.</summary>
    public string? QrCodeName { get; init; }
    /// <summary>The waiter serving the order, as the order names them.</summary>
    public string? WaiterName { get; init; }
    /// <summary>How many guests sit at the order; null when not given.</summary>
    public int? Guests { get; init; }
    public string? InterfaceLanguage { get; init; }
    /// <summary>ISO times as the cloud writes them.</summary>
    public string? CreatedAt { get; init; }
    public string? UpdatedAt { get; init; }
    public string? SessionStart { get; init; }
    public string? ScheduledFor { get; init; }
    public bool HandedOver { get; init; }
    /// <summary>The last day (<c>yyyy-MM-dd</c>) a layaway holds the order's goods; null for an order that is no layaway.</summary>
    public string? LayawayUntil { get; init; }
    public IReadOnlyList<OrderItemRef> ItemIds { get; init; } = [];
}

/// <summary>An item of an order summary: item id, quantity and name.</summary>
public sealed record OrderItemRef(string Id, double Quantity = 1, string? Name = null);
