// Stand-in for the cloud's delivery paths, used by tests only: GET /geocode finds the addresses the test sets (an
// unknown one gives an empty list) and POST /delivery/quote answers the zone the test sets.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>The points <c>/geocode</c> finds, by address.</summary>
    public ConcurrentDictionary<string, (double Lat, double Lng)> Addresses { get; } = new();

    /// <summary>What <c>/delivery/quote</c> answers.</summary>
    public JsonObject DeliveryZone { get; set; } = new() { ["zoneLabel"] = "Centre", ["distanceKm"] = 2.4, ["etaMinutes"] = 35, ["fee"] = 4.5 };

    private void MapDelivery()
    {
        _app.MapGet("/geocode", ctx =>
        {
            ctx.Response.ContentType = "application/json";
            var hit = Addresses.TryGetValue(ctx.Request.Query["q"].ToString(), out var p)
                ? new JsonArray(new JsonObject { ["lat"] = p.Lat, ["lng"] = p.Lng }) : [];
            return ctx.Response.WriteAsync(hit.ToJsonString());
        });
        _app.MapPost("/delivery/quote", ctx => Answer(ctx, _ => (JsonObject)DeliveryZone.DeepClone()));
    }
}
