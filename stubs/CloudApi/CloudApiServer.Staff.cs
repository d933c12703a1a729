// Stand-in for the cloud's staff credential path, used by tests only: POST /staff/set-pin.
// A PIN already in TakenPins answers 409 "pin_taken"; any other is saved.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>PINs other staff already hold.</summary>
    public HashSet<string> TakenPins { get; } = [];

    private void MapStaff() =>
        _app.MapPost("/staff/set-pin", ctx =>
        {
            if (!TakenPins.Contains(LastBody(ctx)["pin"]?.ToString() ?? "")
                || !ctx.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.Ordinal))
                return Json(ctx, new JsonObject { ["ok"] = true });
            ctx.Response.StatusCode = 409;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync("{\"code\":\"pin_taken\"}");
        });
}
