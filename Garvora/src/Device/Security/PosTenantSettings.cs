using System.Text.Json.Nodes;

namespace Garvora.Device.Security;

/// <summary>Settings the tenant's catalog carries for every register of the account.</summary>
public static class PosTenantSettings
{
    /// <summary>
    /// True when the catalog enables card payment: an explicit <c>cardPaymentEnabled</c> flag
    /// (also under <c>settings</c>), else <c>card</c> among its <c>paymentMethods</c>. No catalog,
    /// or one that says nothing, is cash only.
    /// </summary>
    public static bool CardPaymentEnabled(JsonNode? catalog)
    {
        foreach (var scope in new[] { catalog as JsonObject, catalog?["settings"] as JsonObject })
        {
            if (scope is null) continue;
            if (scope["cardPaymentEnabled"] is JsonValue flag && flag.TryGetValue<bool>(out var on)) return on;
            if (scope["paymentMethods"] is JsonArray methods)
                return methods.Any(m => m is JsonValue v && v.TryGetValue<string>(out var s) && string.Equals(s, "card", StringComparison.OrdinalIgnoreCase));
        }
        return false;
    }
}
