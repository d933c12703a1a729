namespace DravaTra.Service.StockTools;

/// <summary>The back-office stock pages the register opens in the browser.</summary>
public static class PosStockTools
{
    /// <summary>The admin site's stock page in the interface language: <c>{adminWebBase}/{locale}/inventory</c>.</summary>
    public static string Url(string adminWebBase, string? locale) =>
        adminWebBase.TrimEnd('/') + "/" + Uri.EscapeDataString(string.IsNullOrWhiteSpace(locale) ? "en" : locale.Trim()) + "/inventory";
}
