namespace DravaTra.Money.NetworkReturn;

/// <summary>The location a neighbour's sale came from, for the refund form: its id, name, and the sale followed by its refunds.</summary>
public sealed record NetworkRefundOrigin(string LocationId, string Name, IReadOnlyList<Receipt> Receipts);
