namespace DravaTra.Money.NetworkReturn;

/// <summary>A location's rule for refunds of sales made elsewhere in the network.</summary>
public sealed record NetworkReturnPolicy(bool Enabled, string Seller = NetworkReturnPolicy.SellerOrigin)
{
    /// <summary>The refund is booked as the origin location's.</summary>
    public const string SellerOrigin = "origin";
    /// <summary>The refund is booked as the refunding location's.</summary>
    public const string SellerHere = "here";

    public static NetworkReturnPolicy Off { get; } = new(false);
}
