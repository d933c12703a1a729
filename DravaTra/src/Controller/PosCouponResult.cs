namespace DravaTra.Controller;

/// <summary>What applying a coupon code gave.</summary>
public abstract record PosCouponResult
{
    private PosCouponResult() { }

    /// <summary>Applied to the ticket.</summary>
    public sealed record Applied(PosAppliedCoupon Coupon) : PosCouponResult;

    /// <summary>The code is refused; <see cref="Reason"/> is the server's code (<c>expired</c>, <c>min_order</c>, <c>used</c>, …).</summary>
    public sealed record Invalid(string Reason) : PosCouponResult;

    /// <summary>The coupon service cannot be reached now.</summary>
    public sealed record Unavailable : PosCouponResult;
}
