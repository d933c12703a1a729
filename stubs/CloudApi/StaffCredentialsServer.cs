// Stand-in for the cloud's staff credential path, used by tests only: POST /staff/set-pin.
// A PIN already in Taken answers 409 "pin_taken"; any other is saved.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.CloudApi;

/// <summary>The staff credential path on 127.0.0.1 with a free port.</summary>
public sealed class StaffCredentialsServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>PINs other staff already hold.</summary>
    public HashSet<string> Taken { get; } = [];

    public string ApiBase { get; private set; } = "";

    private StaffCredentialsServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.MapPost("/staff/set-pin", async ctx =>
        {
            var pin = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync())?["pin"]?.ToString() ?? "";
            await Reply(ctx, Taken.Contains(pin) ? 409 : 200);
        });
    }

    public static async Task<StaffCredentialsServer> StartAsync()
    {
        var s = new StaffCredentialsServer();
        await s._app.StartAsync();
        s.ApiBase = s._app.Urls.First();
        return s;
    }

    private static Task Reply(HttpContext ctx, int status)
    {
        if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.Ordinal)) status = 401;
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(status == 409 ? "{\"code\":\"pin_taken\"}" : "{\"ok\":true}");
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
