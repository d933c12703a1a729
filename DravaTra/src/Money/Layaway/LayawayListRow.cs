using Garvora.Core.Models;

namespace DravaTra.Money.Layaway;

/// <summary>An open order held as a layaway, with its deadline.</summary>
public sealed record LayawayListRow(OrderSummary Order, string Until);
