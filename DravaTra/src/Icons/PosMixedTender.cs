namespace DravaTra.Icons;

/// <summary>A cash + card split as read from the sheet: the cash taken and the card charge (null while not set).</summary>
public sealed record PosMixedTender(double Cash, double? Card);
