using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Money;

/// <summary>
/// The account's guest directory (phones and names) for the tab tender. Read from the money API
/// (<c>crm/guests/directory</c>) where the cloud channel is on, else from the account's storage
/// file; the last good copy is kept in the cache folder and used when neither answers.
/// </summary>
public sealed class GuestDirectory(
    Func<CancellationToken, Task<bool>> cloudEnabled,
    Func<CancellationToken, Task<string>> ownerId,
    Func<string, string, CancellationToken, Task<byte[]?>> readStorage,
    MoneyPost money,
    string cacheDir)
{
    /// <summary>The storage bucket holding the directory file.</summary>
    public const string Bucket = "data";

    private string CachePath => Path.Combine(cacheDir, "guest-directory.json");

    public async Task<IReadOnlyList<DirectoryGuest>> LoadAsync(CancellationToken ct)
    {
        JsonNode? fresh = null;
        try
        {
            var owner = await ownerId(ct).ConfigureAwait(false);
            if (await cloudEnabled(ct).ConfigureAwait(false))
                fresh = await money.PostAsync("crm/guests/directory", new JsonObject { ["ownerId"] = owner }, ct).ConfigureAwait(false);
            else if (await readStorage(Bucket, $"users/{owner}/crm/guests.json", ct).ConfigureAwait(false) is { Length: > 0 } bytes)
                fresh = JsonNode.Parse(bytes);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            fresh = null;
        }
        if (fresh is not null)
        {
            try
            {
                Directory.CreateDirectory(cacheDir);
                await File.WriteAllTextAsync(CachePath, fresh.ToJsonString(), ct).ConfigureAwait(false);
            }
            catch (IOException) { /* the cache is a convenience only */ }
            return Parse(fresh);
        }
        try
        {
            return File.Exists(CachePath) ? Parse(JsonNode.Parse(await File.ReadAllTextAsync(CachePath, ct).ConfigureAwait(false))) : [];
        }
        catch (Exception e) when (e is IOException or JsonException) { return []; }
    }

    /// <summary>Guests from a reply: an array, or an object with "guests"; entries without a valid phone are skipped.</summary>
    public static IReadOnlyList<DirectoryGuest> Parse(JsonNode? node)
    {
        var list = node as JsonArray ?? node?["guests"] as JsonArray;
        if (list is null) return [];
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var guests = new List<DirectoryGuest>();
        foreach (var g in list.OfType<JsonObject>())
        {
            var phone = Debts.NormalizePhone(g["phone"]?.ToString());
            if (!Debts.PhoneValid(phone) || !seen.Add(phone)) continue;
            var name = g["name"]?.ToString();
            guests.Add(new DirectoryGuest(phone, string.IsNullOrWhiteSpace(name) ? null : name.Trim()));
        }
        return guests;
    }
}
