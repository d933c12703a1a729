namespace DravaTra.Money.Layaway;

/// <summary>The layaway state of an order, or why it could not be had.</summary>
public sealed record LayawayPrepare(LayawayBlock Block, LayawayState? State = null);
