namespace Garvora.Orders.KitchenPaper;

/// <summary>Number rules shared with the web register's kitchen code.</summary>
public static class KitchenJs
{
    /// <summary>Rounds to three decimals as JavaScript's <c>Math.round(x * 1000) / 1000</c> does (halves up).</summary>
    public static double Round3(double x) => Math.Floor(x * 1000 + 0.5) / 1000;
}
