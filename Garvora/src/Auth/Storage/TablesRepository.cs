using Garvora.Auth.Account;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Hall;

namespace Garvora.Auth.Storage;

/// <summary>The tables of the account's locations, from its QR codes (<c>users/{owner}/codes.json</c>).</summary>
public sealed class TablesRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public const string File = "codes.json";

    /// <summary>The tables, of one location when <paramref name="locationId"/> is given.</summary>
    public async Task<IReadOnlyList<TableCode>> FetchTableCodesAsync(string? locationId = null, CancellationToken ct = default)
    {
        var codes = await OwnerFiles.ReadAsync(storage, sessions, File,
            t => GarvoraJson.Deserialize<Dictionary<string, CodeEntry>>(t) ?? [], [], ct).ConfigureAwait(false);
        var tables = ParseTableCodes(codes);
        log?.Info("tables", $"{tables.Count} table codes");
        return locationId is null ? tables : tables.Where(t => t.LocationId == locationId).ToList();
    }

    /// <summary>
    /// The table codes of the file: enabled codes of a location whose type is "table" or unset,
    /// named by their name (the id when unnamed), in location order and then by name with numbers
    /// in number order ("2" before "10"). A service charge type other than "fixed" is a percentage.
    /// </summary>
    public static IReadOnlyList<TableCode> ParseTableCodes(IReadOnlyDictionary<string, CodeEntry> codes) =>
        codes.Where(c => !c.Value.Disabled && !string.IsNullOrEmpty(c.Value.LocationId)
                         && (c.Value.Type is null || string.Equals(c.Value.Type, "table", StringComparison.OrdinalIgnoreCase)))
            .Select(c => new TableCode(c.Key, string.IsNullOrWhiteSpace(c.Value.Name) ? c.Key : c.Value.Name.Trim(), c.Value.LocationId!,
                c.Value.ServiceChargeEnabled, c.Value.ServiceChargeType == "fixed" ? "fixed" : "percentage", c.Value.ServiceChargeValue))
            .OrderBy(t => t.LocationId, StringComparer.Ordinal)
            .ThenBy(t => t.Name, StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.CompareOptions.NumericOrdering | System.Globalization.CompareOptions.IgnoreCase))
            .ToList();
}
