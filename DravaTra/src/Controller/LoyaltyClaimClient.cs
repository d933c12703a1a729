using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace DravaTra.Controller;

/// <summary>Claims a receipt's loyalty points for a guest after the sale, through the money API (<c>loyalty/claim</c>).</summary>
public sealed class LoyaltyClaimClient(MoneyPost money)
{
    /// <summary>
    /// Claims the order's points for the guest with <paramref name="phoneE164"/>. A refusal throws
    /// <see cref="LoyaltyClaimException"/> with the server's code (<c>too_old</c>, <c>already_claimed</c>, <c>no_program</c>, …).
    /// </summary>
    public async Task<LoyaltyClaimResult> ClaimAsync(string ownerId, string locationId, string? orderFolder, string orderId,
        string phoneE164, string? clerkName, CancellationToken ct)
    {
        JsonNode? reply;
        try
        {
            reply = await money.PostAsync("loyalty/claim", new JsonObject
            {
                ["ownerId"] = ownerId,
                ["locationId"] = locationId,
                ["orderFolder"] = orderFolder,
                ["orderId"] = orderId,
                ["phone"] = phoneE164,
                ["clerkName"] = clerkName,
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500 && e.ErrorCode is { Length: > 0 } code)
        {
            throw new LoyaltyClaimException(code);
        }
        if (reply?["error"] is JsonValue err && err.TryGetValue(out string? refused) && refused.Length > 0)
            throw new LoyaltyClaimException(refused);
        return new LoyaltyClaimResult(Int(reply?["points"]), Int(reply?["stamps"]),
            reply?["pending"] is JsonValue p && p.TryGetValue(out bool pending) && pending);
    }

    private static int Int(JsonNode? n) => n is JsonValue v && v.TryGetValue(out int i) ? Math.Max(0, i) : 0;
}
