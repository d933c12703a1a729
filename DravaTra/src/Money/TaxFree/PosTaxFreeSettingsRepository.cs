using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Storage;

namespace DravaTra.Money.TaxFree;

/// <summary>
/// A location's tax-free settings: read from the account's data bucket
/// (<c>users/{owner}/tax-free/{location}.json</c>), saved through <c>PUT {ApiBase}/pos/tax-free/settings</c> with
/// the person's ID token. A location without a file gets the defaults; settings are always made to fit the
/// country (an operator it offers, a web portal address, a minimum of zero or more).
/// </summary>
public sealed class PosTaxFreeSettingsRepository(IS3Storing storage, SessionManager sessions, HttpClient? http)
{
    public const string SavePath = "/pos/tax-free/settings";
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(20) };

    public async Task<TaxFreeSettings> ReadAsync(string locationId, string? country, CancellationToken ct)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        string text;
        try { text = await storage.DownloadTextAsync(sessions.Brand.DataBucket, KeyOf(owner, locationId), ct).ConfigureAwait(false); }
        catch (FileNotFoundException) { return Normalize(TaxFreeSettings.Default, country); }
        return Normalize(GarvoraJson.Deserialize<TaxFreeSettings>(text) ?? TaxFreeSettings.Default, country);
    }

    /// <summary>Saves the settings and returns them as stored.</summary>
    public async Task<TaxFreeSettings> SaveAsync(string locationId, TaxFreeSettings draft, string? country, CancellationToken ct)
    {
        var settings = Normalize(draft, country);
        using var request = new HttpRequestMessage(HttpMethod.Put, sessions.Brand.ApiBase.TrimEnd('/') + SavePath)
        {
            Content = JsonContent.Create(new JsonObject
            {
                ["locationId"] = locationId,
                ["settings"] = JsonSerializer.SerializeToNode(settings, GarvoraJson.Options),
            }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false));
        using var response = await (http ?? Shared).SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var reply = await response.Content.ReadFromJsonAsync<JsonObject>(GarvoraJson.Options, ct).ConfigureAwait(false);
        return reply?["settings"]?.Deserialize<TaxFreeSettings>(GarvoraJson.Options) is { } saved ? Normalize(saved, country) : settings;
    }

    public static string KeyOf(string ownerId, string locationId) => $"users/{ownerId}/tax-free/{locationId}.json";

    /// <summary>The settings made to fit the country and trimmed: blank texts become null, the operator's name is kept for "other" only.</summary>
    public static TaxFreeSettings Normalize(TaxFreeSettings s, string? country)
    {
        var operators = PosTaxFree.OperatorsFor(country);
        var op = operators.Contains(s.Operator) ? s.Operator : operators[0];
        var portal = Blank(s.PortalUrl) is { } url && Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme is "https" or "http" ? url : null;
        return new TaxFreeSettings(s.Enabled, op, op == "other" ? Blank(s.OperatorName) : null, Blank(s.MerchantId), portal,
            s.MinTotal is > 0 and var min ? Math.Round(min, 2, MidpointRounding.AwayFromZero) : null, s.MinIncludesVat);
    }

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
