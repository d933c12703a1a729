using DravaTra.Paper;
using Garvora.Core.Models;

namespace Garvora.Orders.Bill;

/// <summary>Why a bill cannot be moved to another table.</summary>
public enum TransferBlock
{
    /// <summary>The bill is closed (completed, cancelled, refunded).</summary>
    Terminal,
    /// <summary>The bill is paid.</summary>
    Paid,
    /// <summary>A delivery platform's order: it has no table.</summary>
    Aggregator,
    /// <summary>No target table.</summary>
    NoTable,
    /// <summary>The bill is already at that table.</summary>
    SameTable,
    /// <summary>The bill belongs to another location.</summary>
    OtherLocation,
}

/// <summary>The checks a move of a bill to another table must pass.</summary>
public static class TableTransfer
{
    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded" };

    /// <summary>The first reason the bill cannot move to table <paramref name="codeId"/> at <paramref name="locationId"/>; null when it can.</summary>
    public static TransferBlock? Block(OrderSummary order, string? codeId, string? locationId)
    {
        if (Closed.Contains(order.Status ?? "")) return TransferBlock.Terminal;
        if (string.Equals(order.PaymentStatus, "paid", StringComparison.OrdinalIgnoreCase)) return TransferBlock.Paid;
        if (order.Source is { } s && OrderPrintSnapshots.Platforms.Contains(s.ToLowerInvariant())) return TransferBlock.Aggregator;
        if (string.IsNullOrWhiteSpace(codeId)) return TransferBlock.NoTable;
        if (string.Equals(order.QrCode, codeId, StringComparison.OrdinalIgnoreCase)) return TransferBlock.SameTable;
        return order.LocationId != locationId ? TransferBlock.OtherLocation : null;
    }
}
