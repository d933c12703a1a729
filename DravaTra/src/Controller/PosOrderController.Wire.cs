using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Models;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    private static readonly JsonSerializerOptions KeepJson = new(JsonSerializerDefaults.Web);

    /// <summary>The money API; without one (not signed in) a call fails as offline.</summary>
    private MoneyPost Api => _services.Post ?? throw new InvalidOperationException(Words.Offline(_locale));

    /// <summary>A POST to the money API whose reply is an object (an empty reply is an empty object).</summary>
    private async Task<JsonObject> CallAsync(string path, JsonObject body, CancellationToken ct) =>
        await Api.PostAsync(path, body, ct).ConfigureAwait(false) as JsonObject ?? new JsonObject();

    /// <summary>Who acts now: the operator signed in with a PIN, else the signed-in staff member.</summary>
    private StaffIdentity Actor() => _operator is { } op ? new StaffIdentity(op.Sub, op.Name, op.Role)
        : _services.Staff?.Invoke() ?? new StaffIdentity("", null, null);

    private JsonObject ActorJson()
    {
        var a = Actor();
        return new JsonObject { ["sub"] = a.Sub, ["name"] = a.Name, ["role"] = a.Role, ["ticket"] = _operator?.Ticket };
    }

    private static JsonObject? AuditJson(ReceiptAudit? audit) => audit is null ? null : JsonSerializer.SerializeToNode(audit, KeepJson) as JsonObject;

    internal static JsonObject? ApprovalJson(ReceiptApproval? a) => a is null ? null : new JsonObject
    {
        ["bySub"] = a.BySub, ["byName"] = a.ByName, ["byRole"] = a.ByRole, ["kind"] = a.Kind, ["detail"] = a.Detail, ["at"] = a.At, ["ticket"] = a.Ticket,
    };

    private static string NowIso() => DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture);

    private static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private static string? Str(JsonNode? n) => ViewJson.Str(n);

    private static double? Num(JsonNode? n) => ViewJson.Num(n);

    private static bool Flag(JsonNode? n) => ViewJson.Bool(n) ?? false;

    /// <summary>A record read back from JSON the register kept (web names); null when it does not read.</summary>
    private static T? FromJson<T>(JsonNode? n) where T : class
    {
        if (n is null) return null;
        try { return n.Deserialize<T>(KeepJson); }
        catch (JsonException) { return null; }
    }

    private static JsonNode? ToJson<T>(T value) => JsonSerializer.SerializeToNode(value, KeepJson);

    /// <summary>Keeps a value in the local copy under the register's own name, to be read when the cloud is away.</summary>
    private void Keep(string name, JsonNode? value)
    {
        if (_services.Copy is not { } copy || value is null) return;
        try { copy.Write("pos/" + name, value.ToJsonString(), NowMs()); }
        catch (Exception e) when (e is IOException or InvalidOperationException or UnauthorizedAccessException or Microsoft.Data.Sqlite.SqliteException)
        {
            Report(e, "local copy");
        }
    }

    /// <summary>The kept value and when it was kept; null when none.</summary>
    private (JsonNode Value, long AtMs)? Kept(string name)
    {
        if (_services.Copy?.Read("pos/" + name) is not { } file) return null;
        try { return JsonNode.Parse(file.Body) is { } n ? (n, file.FetchedAtMs) : null; }
        catch (JsonException) { return null; }
    }

    private bool Online => _services.Post is not null && _services.IsOnline?.Invoke() != false;
}
