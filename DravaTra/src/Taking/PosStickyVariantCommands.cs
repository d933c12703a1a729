using System.Globalization;

namespace DravaTra.Taking;

/// <summary>The sticky size's facts in the command context.</summary>
public static class PosStickyVariantCommands
{
    public static class Facts
    {
        /// <summary>The fact key that carries how many sizes are armed ("sticky.count.2").</summary>
        public static string Count(int armed) => "sticky.count." + Math.Max(0, armed).ToString(CultureInfo.InvariantCulture);
    }
}
