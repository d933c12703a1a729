using System.Globalization;

namespace DravaTra.Taking;

/// <summary>The short marks of a ticket line's rail: its guest, course and quantity, and the quantity's spoken label.</summary>
public static class PosCartTexts
{
    /// <summary>The quantity's accessible name; {0} is the line.</summary>
    public const string QuantityLabel = "Quantity of {0}";

    /// <summary>"G2" for the line's guest, "G–" for a shared line.</summary>
    public static string FormatLineGuest(int? guestNo) => guestNo is > 0 ? "G" + guestNo.Value.ToString(CultureInfo.InvariantCulture) : "G–";

    /// <summary>"C1" for the line's course, "C–" without one.</summary>
    public static string FormatLineCourse(int course) => course > 0 ? "C" + course.ToString(CultureInfo.InvariantCulture) : "C–";

    /// <summary>"2" or "0.35" (up to three decimals).</summary>
    public static string FormatLineQty(double quantity) => quantity.ToString("0.###", CultureInfo.CurrentCulture);

    /// <summary>The line's name for a label; "item" when it has none.</summary>
    public static string LineLabel(string? name) => string.IsNullOrWhiteSpace(name) ? "item" : name.Trim();
}
