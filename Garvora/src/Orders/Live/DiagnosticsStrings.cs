using Garvora.UI.Localization;

namespace Garvora.Orders.Live;

/// <summary>Diagnostic notices in the interface language.</summary>
public static class DiagnosticsStrings
{
    /// <summary>The refund history of a receipt at another location could not be compared; <paramref name="error"/> says why.</summary>
    public static string HistoryComparisonFailed(string? error)
    {
        var head = GarvoraLanguage.Current == "ru" ? "история возвратов не сверена" : "refund history not compared";
        return string.IsNullOrWhiteSpace(error) ? head : head + ": " + error.Trim();
    }
}
