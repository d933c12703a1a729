using System.Text.Json;
using DravaTra.Money;
using Garvora.Auth.Storage;
using Garvora.Core.Json;

namespace Garvora.Auth.Net;

/// <summary>Reads receipts of the registry into <see cref="Receipt"/>s.</summary>
public static class ReceiptsClient
{
    /// <summary>
    /// The location's receipts from the local registry copy, newest first. A document that does not
    /// read as a receipt with an id is skipped; a receipt without a location takes <paramref name="locationId"/>.
    /// </summary>
    public static IReadOnlyList<Receipt> ParseReceipts(IReceiptsDb db, string locationId)
    {
        var list = new List<Receipt>();
        foreach (var doc in db.ReceiptDocs(locationId))
        {
            Receipt? rc;
            try { rc = GarvoraJson.Deserialize<Receipt>(doc); }
            catch (JsonException) { continue; }
            if (rc is { Id.Length: > 0 }) list.Add(string.IsNullOrEmpty(rc.LocationId) ? rc with { LocationId = locationId } : rc);
        }
        return list;
    }
}
