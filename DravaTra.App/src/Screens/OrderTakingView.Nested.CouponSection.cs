namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The ticket's coupon section: the promo code state it draws and applies.</summary>
    private sealed partial class CouponSection : PromoCodeState
    {
        private OrderTakingView owner => view;
    }
}
