namespace DravaTra.Money.NetworkReturn;

/// <summary>Where a network refund is booked: the sale's origin location, the refunding location's currency and the seller by policy ("origin" or "here").</summary>
public sealed record NetworkRefundTarget(string OriginLocationId, string Currency, string Seller);
