/*
 * Checks the coupon finder's choice. A pick is checked against the newest code set. A code set
 * from another database id is reported as a race, and the newer set is used. With coupons ignored
 * there is no choice, and ChoiceWrongCode then answers "unavailable".
 */
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Controller;

public sealed class CouponFinderTests
{
    [Fact]
    public void Pick_is_checked_against_the_newest_codes_and_a_changed_database_is_a_race()
    {
        var load = PosTicketCoupon.FinderLoad("acme", "db1", "coupon-codes/loc1", ignoreCoupons: false);
        var v1 = new PosTicketCoupon.CodeSet("acme", "db1", ["SUMMER10", "VIP-5"]);
        var same = PosTicketCoupon.FinderChoice(load, v1, v1 with { });
        Assert.False(same.RaceProblem);
        // The match ignores case and surrounding spaces, so " summer10 " is accepted as SUMMER10.
        Assert.Null(PosTicketCoupon.ChoiceWrongCode(same.Choice, " summer10 "));
        Assert.Equal("invalid", PosTicketCoupon.ChoiceWrongCode(same.Choice, "WINTER20"));

        var changed = PosTicketCoupon.FinderChoice(load, v1, new PosTicketCoupon.CodeSet("acme", "db2", ["WINTER20"]));
        Assert.True(changed.RaceProblem);
        Assert.Equal("db2", changed.Choice?.DbId);

        var ignored = PosTicketCoupon.FinderLoad("acme", "db1", "coupon-codes/loc1", ignoreCoupons: true);
        Assert.Null(PosTicketCoupon.FinderChoice(ignored, v1, v1).Choice);
        Assert.Equal("unavailable", PosTicketCoupon.ChoiceWrongCode(null, "SUMMER10"));
    }
}
