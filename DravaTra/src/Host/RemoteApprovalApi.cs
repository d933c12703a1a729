using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;

namespace DravaTra.Host;

/// <summary>A remote approval request as the cloud keeps it: its id, status (pending, approved, declined, expired, cancelled), expiry and who decided.</summary>
public sealed record RemoteApprovalRequest(string Id, string Status, DateTimeOffset? ExpiresAt, string? DecidedBy, string? Reason)
{
    public bool Pending => Status == "pending";
}

/// <summary>
/// The staff API's remote approvals (<c>{ApiBase}/approvals/remote…</c>): ask a supervisor's app to approve a gated
/// action, read the request's status, cancel it, and apply an approved request to get the sealed approval stamp.
/// </summary>
public sealed class RemoteApprovalApi(MoneyPost post, Func<string, CancellationToken, Task<JsonNode?>> get)
{
    private const string Base = "approvals/remote";

    /// <summary>Sends the request with its order context and the cashier's note.</summary>
    public async Task<RemoteApprovalRequest> CreateAsync(RemoteApprovalFlow.Ask ask, RemoteApprovalContext context, string? note, CancellationToken ct)
    {
        var body = new JsonObject
        {
            ["locationId"] = ask.LocationId, ["kind"] = ask.Kind, ["detail"] = ask.Detail, ["note"] = string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            ["operatorTicket"] = ask.OperatorTicket,
            ["context"] = new JsonObject
            {
                ["orderId"] = context.OrderId, ["revision"] = context.Revision, ["folder"] = context.Folder, ["total"] = context.Total,
                ["lines"] = context.Lines, ["unsaved"] = context.Unsaved, ["discountPct"] = context.Scope.DiscountPct,
                ["amount"] = context.Scope.Amount,
                ["lineIds"] = context.Scope.LineIds is { } ids ? new JsonArray([.. ids.Select(i => (JsonNode?)i)]) : null,
            },
        };
        return Parse(await post.PostAsync(Base, body, ct)) ?? throw new InvalidOperationException("remote approval: empty reply");
    }

    /// <summary>The request's current status.</summary>
    public async Task<RemoteApprovalRequest?> GetAsync(string id, CancellationToken ct) =>
        Parse(await get($"{Base}/{Uri.EscapeDataString(id)}", ct));

    /// <summary>Withdraws a pending request.</summary>
    public Task CancelAsync(string id, CancellationToken ct) => post.PostAsync($"{Base}/{Uri.EscapeDataString(id)}/cancel", new JsonObject(), ct);

    /// <summary>Applies an approved request: the cloud seals it once and returns the approval stamp.</summary>
    public async Task<ReceiptApproval> ApplyAsync(string id, CancellationToken ct)
    {
        var reply = await post.PostAsync($"{Base}/{Uri.EscapeDataString(id)}/apply", new JsonObject(), ct);
        var a = reply?["approval"] as JsonObject ?? reply as JsonObject ?? throw new InvalidOperationException("remote approval: no stamp");
        string? S(string k) => a[k] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
        return new ReceiptApproval
        {
            BySub = S("bySub") ?? throw new InvalidOperationException("remote approval: stamp without approver"),
            ByName = S("byName"), ByRole = S("byRole"), Kind = S("kind") ?? "", Detail = S("detail"), At = S("at"), Ticket = S("ticket"),
        };
    }

    private static RemoteApprovalRequest? Parse(JsonNode? n)
    {
        if ((n?["request"] ?? n) is not JsonObject o || o["id"] is not JsonValue idv || !idv.TryGetValue<string>(out var id)) return null;
        string? S(JsonNode? x) => x is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
        DateTimeOffset? expires = DateTimeOffset.TryParse(S(o["expiresAt"]), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var e) ? e : null;
        var decided = S(o["decidedBy"]?["name"]) ?? S(o["decidedBy"]);
        return new RemoteApprovalRequest(id, (S(o["status"]) ?? "pending").ToLowerInvariant(), expires, decided, S(o["reason"]));
    }
}
