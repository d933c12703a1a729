namespace Garvora.Orders.Bill;

/// <summary>The cash rounding correction as shown on the pay sheet.</summary>
public static class PosCashRounding
{
    /// <summary>The correction with its sign: "+0.05 ₽" when rounded up, "−0.03 ₽" when rounded down.</summary>
    public static string Signed(double correction, Func<double, string> price) =>
        (correction < 0 ? "−" : "+") + price(Math.Abs(correction));
}
