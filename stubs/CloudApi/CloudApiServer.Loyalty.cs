// Stand-in for the cloud's birthday-gift paths, used by tests only: it answers the guest's status from what the test
// sets, files one redemption per phone and period (a second claim is refused with 409 already_given), and releases it.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>The reward <c>loyalty/birthday/status</c> offers; null: the guest has no birthday gift now.</summary>
    public JsonObject? BirthdayReward { get; set; }

    /// <summary>The redemptions filed, by "phone/period".</summary>
    public ConcurrentDictionary<string, JsonObject> BirthdayRedemptions { get; } = new();

    private void MapLoyalty()
    {
        _app.MapPost("/loyalty/birthday/status", ctx => Refusable(ctx, null, b => new JsonObject
        {
            ["eligible"] = BirthdayReward is not null, ["delta"] = 2, ["period"] = 2025, ["reward"] = BirthdayReward?.DeepClone(),
            ["used"] = BirthdayRedemptions.GetValueOrDefault(b["phone"] + "/2025")?.DeepClone(),
        }));
        _app.MapPost("/loyalty/birthday/claim", ctx =>
        {
            var b = LastBody(ctx);
            var filed = new JsonObject { ["at"] = "2025-03-01T10:00:00Z", ["byName"] = b["operatorName"]?.DeepClone(), ["redeemRef"] = b["redeemRef"]?.DeepClone() };
            return BirthdayRedemptions.TryAdd(b["phone"] + "/" + b["period"], filed) ? Json(ctx, new JsonObject { ["ok"] = true }) : Refused(ctx, 409, "already_given");
        });
        _app.MapPost("/loyalty/birthday/release", ctx =>
        {
            var b = LastBody(ctx);
            var key = b["phone"] + "/" + b["period"];
            var mine = BirthdayRedemptions.TryGetValue(key, out var r) && (b["force"]?.GetValue<bool>() == true || r["redeemRef"]?.ToString() == b["redeemRef"]?.ToString());
            return mine && BirthdayRedemptions.TryRemove(key, out _) ? Json(ctx, new JsonObject { ["ok"] = true }) : Refused(ctx, 409, "not_filed");
        });
    }

    private JsonObject LastBody(HttpContext ctx) =>
        JsonNode.Parse(Calls.LastOrDefault(c => c.Call == "POST " + ctx.Request.Path).Body) as JsonObject ?? new JsonObject();
}
