using System.Globalization;

namespace Garvora.Print;

/// <summary>
/// The values a document's codes and texts may name in braces: <c>{orderNumber}</c>,
/// <c>{billNumber}</c>, <c>{orderTotal}</c>, <c>{roundedOrderTotal}</c>, <c>{locationId}</c>,
/// <c>{locationName}</c>, <c>{time}</c>.
/// </summary>
public sealed record PrintCodeVars(
    string? OrderNumber,
    string? BillNumber,
    double? OrderTotal,
    double? RoundedOrderTotal,
    string LocationId,
    string? LocationName,
    string? Time)
{
    /// <summary>The text with every known name filled (an unknown value becomes empty); other braces stay as written.</summary>
    public string Fill(string text)
    {
        static string N(double? v) => v?.ToString("0.##", CultureInfo.InvariantCulture) ?? "";
        return text
            .Replace("{orderNumber}", OrderNumber ?? "", StringComparison.Ordinal)
            .Replace("{billNumber}", BillNumber ?? "", StringComparison.Ordinal)
            .Replace("{orderTotal}", N(OrderTotal), StringComparison.Ordinal)
            .Replace("{roundedOrderTotal}", N(RoundedOrderTotal ?? OrderTotal), StringComparison.Ordinal)
            .Replace("{locationId}", LocationId, StringComparison.Ordinal)
            .Replace("{locationName}", LocationName ?? "", StringComparison.Ordinal)
            .Replace("{time}", Time ?? "", StringComparison.Ordinal);
    }
}
