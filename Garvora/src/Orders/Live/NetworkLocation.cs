namespace Garvora.Orders.Live;

/// <summary>A location of the brand's network where a return can be looked up.</summary>
public sealed record NetworkLocation(string LocationId, string Name);
