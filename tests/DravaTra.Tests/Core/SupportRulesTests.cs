/*
 * Unit checks for small till rules: cash count totals, tip rounding, which scanned codes can be
 * bound to a product, and how a shift's location is chosen.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;

namespace DravaTra.Tests.Core;

public sealed class SupportRulesTests
{
    /// <summary>
    /// 1000 + 200 + 0.3 + 0.05 + 49.95 = 1250.3. The assertion compares exactly, so a binary float
    /// tail in the sum would fail it.
    /// </summary>
    [Fact]
    public void Cash_count_total_adds_denominations_and_rest_without_float_tails() =>
        Assert.Equal(1250.3, new CashCount([new(1000, 1), new(100, 2), new(0.1, 3), new(0.05, 1)], 49.95).Total);

    /// <summary>
    /// A zero subtotal or a negative percent both give a tip of 0.
    /// </summary>
    [Theory]
    [InlineData(33.33, 15, 5.0)]    // 4.9995 → 5.00, half away from zero
    [InlineData(10.05, 10, 1.01)]   // 1.005 stays 1.01 (decimal, not double's 1.00499…)
    [InlineData(0, 10, 0.0)]
    [InlineData(20, -5, 0.0)]
    public void Tip_after_payment_is_a_rounded_percent_of_the_subtotal(double subtotal, int percent, double tip) =>
        Assert.Equal(tip, TipAfterPayment.TipFromPercent(subtotal, percent));

    /// <summary>
    /// With ruMarking on, the long marking code is refused because it names one pack rather than
    /// the product; with it off, the same text binds.
    /// </summary>
    [Theory]
    [InlineData("4601234567893", false, true)]                  // EAN-13, check digit right
    [InlineData("4601234567890", false, false)]                 // check digit wrong
    [InlineData("ABC-123", false, true)]                        // the shop's own code
    [InlineData("AB 123", false, false)]
    [InlineData("010460123456789321abcDEF1234567", true, false)] // marking code of one pack
    [InlineData("010460123456789321abcDEF1234567", false, true)]
    public void Only_a_code_that_names_the_product_binds(string code, bool ruMarking, bool bindable) =>
        Assert.Equal(bindable, PosBarcodeBind.IsBindable(code, ruMarking));

    [Fact]
    public void Shift_location_prefers_the_taking_location_then_the_shift_pref_and_asks_among_many()
    {
        LocationInfo a = new() { Id = "a" }, b = new() { Id = "b" };
        // The taking location "gone" is not in the list, so the shift preference b wins over a.
        Assert.Same(b, Assert.IsType<ShiftLocationResolution.Resolved>(ShiftLocationResolution.Resolve("gone", "b", "a", [a, b])).Location);
        // With no taking location or shift preference and the value "all", every location is
        // offered as a candidate.
        Assert.Equal([a, b], Assert.IsType<ShiftLocationResolution.Choose>(ShiftLocationResolution.Resolve(null, null, "all", [a, b])).Candidates);
        // An empty list gives NoLocation even when a location id is given.
        Assert.IsType<ShiftLocationResolution.NoLocation>(ShiftLocationResolution.Resolve("a", null, null, []));
    }
}
