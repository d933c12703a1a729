namespace DravaTra.OrderLifecycle;

/// <summary>Looks a delivery address up through the cloud's geocoder.</summary>
public static class PosGeocoder
{
    /// <summary>
    /// A lookup that GETs <c>{apiBase}/geocode?q={address}&amp;lang={lang}</c> (the brand's API) and hands back the
    /// reply's JSON text; an error status throws.
    /// </summary>
    public static Func<string, CancellationToken, Task<string>> HttpGet(HttpClient http, string apiBase, string lang) =>
        async (address, ct) =>
        {
            using var res = await http.GetAsync(
                $"{apiBase.TrimEnd('/')}/geocode?q={Uri.EscapeDataString(address.Trim())}&lang={Uri.EscapeDataString(lang)}", ct).ConfigureAwait(false);
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        };
}
