using System.Text.Json.Nodes;

namespace DravaTra.Service.School;

/// <summary>
/// The school section of the staff API for the register: an account looked up by invoice or account number or by its
/// id (<c>POST {ApiBase}/school/pos/lookup</c>), and families found by a child's name or a phone
/// (<c>GET {ApiBase}/school/pos/families</c>). Errors are the staff API's.
/// </summary>
public sealed class PosSchoolClient(Func<string, CancellationToken, Task<JsonNode?>> get, Func<string, JsonNode?, CancellationToken, Task<JsonNode?>> post)
{
    /// <summary>At most this many families come back for one search.</summary>
    public const int FamiliesLimit = 20;

    public async Task<IReadOnlyList<SchoolPosAccount>> LookupAsync(string locationId, string? number = null, string? accountId = null,
        CancellationToken cancellationToken = default)
    {
        var reply = await post("school/pos/lookup", new JsonObject
        {
            ["locationId"] = locationId, ["number"] = number, ["accountId"] = accountId,
        }, cancellationToken).ConfigureAwait(false);
        var list = (reply as JsonObject)?["accounts"] as JsonArray ?? ((reply as JsonObject)?["account"] is JsonObject one ? [one.DeepClone()] : []);
        return [.. list.OfType<JsonObject>().Select(Account).Where(a => a.Id.Length > 0)];
    }

    /// <summary>What a search at the location needs: whether it is by number only, the number lookup and the family search.</summary>
    public SchoolSearchDeps Deps(string locationId, bool numberOnly) => new(numberOnly,
        (number, ct) => LookupAsync(locationId, number: number, cancellationToken: ct),
        (text, ct) => FamiliesAsync(locationId, text, ct));

    private async Task<(IReadOnlyList<SchoolContactFamily> Families, int Total)> FamiliesAsync(string locationId, string text, CancellationToken ct)
    {
        var reply = await get($"school/pos/families?locationId={Uri.EscapeDataString(locationId)}&q={Uri.EscapeDataString(text)}&limit={FamiliesLimit}", ct)
            .ConfigureAwait(false) as JsonObject;
        IReadOnlyList<SchoolContactFamily> families = [.. (reply?["families"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(f => new SchoolContactFamily(Str(f["accountId"]) ?? "", Str(f["label"]) ?? "", Long(f["debtMinor"]),
                [.. (f["students"] as JsonArray ?? []).OfType<JsonObject>().Select(s => Str(s["name"])).OfType<string>().Select(n => new SchoolStudent(n))]))
            .Where(f => f.AccountId.Length > 0)];
        return (families, Math.Max(families.Count, (int)Long(reply?["total"])));
    }

    private static SchoolPosAccount Account(JsonObject a) => new(
        Str(a["id"]) ?? "", Str(a["label"]) ?? "", Long(a["balanceMinor"]), Bool(a["debtOverLimit"]),
        [.. (a["invoices"] as JsonArray ?? []).OfType<JsonObject>().Select(i => new SchoolPosInvoice(Str(i["id"]) ?? "", Str(i["number"]) ?? "",
            Str(i["period"]), Long(i["remainingMinor"]), Bool(i["overdue"]), Str(i["kind"]) ?? "tuition")).Where(i => i.Id.Length > 0)],
        a["payments"] is JsonArray pays
            ? [.. pays.OfType<JsonObject>().Select(p => new SchoolPosPayment(Str(p["entryId"]) ?? "", Str(p["orderId"]), Str(p["at"]) ?? "",
                Long(p["amountMinor"]), Long(p["refundableMinor"]), Str(p["invoiceId"]))).Where(p => p.EntryId.Length > 0 && p.RefundableMinor > 0)]
            : null,
        Str(a["matchedInvoiceId"]), Str(a["matchedStatus"]));

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;

    private static long Long(JsonNode? n) => n is JsonValue v && v.TryGetValue(out long l) ? l : 0;

    private static bool Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue(out bool b) && b;
}

/// <summary>A family search's ways in: number only or not, the lookup by number, and the search by name or phone.</summary>
public sealed record SchoolSearchDeps(bool NumberOnly,
    Func<string, CancellationToken, Task<IReadOnlyList<SchoolPosAccount>>> ByNumber,
    Func<string, CancellationToken, Task<(IReadOnlyList<SchoolContactFamily> Families, int Total)>> Families);
