namespace Garvora.UI.Localization;

/// <summary>The orders-monitor texts by key, read through the app's table.</summary>
public sealed class OrdersText(Func<string, string> lookup)
{
    /// <summary>The text of <paramref name="key"/>.</summary>
    public string this[string key] => lookup(key);
}
