using Garvora.Core.Models;

namespace Garvora.Orders.State;

/// <summary>
/// The order open in the detail card: its summary from the feed, its file once read (null until then), and a
/// one-time notice for the screen (<see cref="Flash"/>, cleared once shown).
/// </summary>
public sealed record DetailUi(OrderSummary? Summary, OrderFile? Order, string? Flash)
{
    public static DetailUi None { get; } = new(null, null, null);
}
