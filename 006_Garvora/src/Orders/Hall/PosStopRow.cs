namespace Garvora.Orders.Hall;

/// <summary>One item of the stop list sheet.</summary>
public sealed record PosStopRow(CdnMenuItem Item);
