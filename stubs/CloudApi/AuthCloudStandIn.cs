// Stand-in for the cloud's sign-in service, used by tests only: POST /auth/sign-in with one known
// account and POST /auth/refresh, on 127.0.0.1 with a free port. Tokens live ExpiresIn seconds.
// With Owner set, ID tokens are unsigned JWTs naming that owner, and GET /storage/{bucket}/{key}
// serves Files ("bucket/key" → text) to a bearer.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DravaTra.Stubs.AuthCloud;

/// <summary>
/// Answers its routes from one background loop over a loopback HttpListener. Each sign-in or
/// successful refresh issues a new numbered refresh token that replaces the previous one, so only
/// the newest token refreshes, and Revoke clears it. Refreshes counts only successful refreshes,
/// and a file read needs only an Authorization header that starts with "Bearer ", whatever follows
/// it.
/// </summary>
public sealed class AuthCloudStandIn : IDisposable
{
    private readonly HttpListener _http = new();
    private readonly string _email, _password;
    private string? _refresh;
    private int _issued;

    public AuthCloudStandIn(string email, string password, int expiresIn)
    {
        (_email, _password, ExpiresIn) = (email, password, expiresIn);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        ApiBase = $"http://127.0.0.1:{port}";
        _http.Prefixes.Add(ApiBase + "/");
        _http.Start();
        _ = Task.Run(LoopAsync);
    }

    public string ApiBase { get; }
    public int ExpiresIn { get; set; }
    public int Refreshes { get; private set; }
    public string? Owner { get; set; }
    public System.Collections.Concurrent.ConcurrentDictionary<string, string> Files { get; } = new();

    /// <summary>Makes the next refresh fail as if the session was revoked.</summary>
    public void Revoke() => _refresh = null;

    private async Task LoopAsync()
    {
        while (_http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _http.GetContextAsync(); }
            catch (Exception) { return; }
            if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url!.AbsolutePath.StartsWith("/storage/"))
            {
                var name = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath["/storage/".Length..]);
                var found = Files.TryGetValue(name, out var file) && ctx.Request.Headers["Authorization"]?.StartsWith("Bearer ") == true;
                ctx.Response.StatusCode = found ? 200 : 404;
                await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(found ? file! : "{}"));
                ctx.Response.Close();
                continue;
            }
            var body = JsonNode.Parse(ctx.Request.InputStream) as JsonObject ?? new JsonObject();
            string? S(string n) => body[n]?.GetValue<string>();
            var (status, reply) = ctx.Request.Url!.AbsolutePath switch
            {
                "/auth/sign-in" when S("email") == _email && S("password") == _password => (200, Issue()),
                "/auth/sign-in" => (401, new JsonObject { ["error"] = "invalid_credentials" }),
                "/auth/refresh" when _refresh is not null && S("refreshToken") == _refresh => Refresh(),
                "/auth/refresh" => (401, new JsonObject { ["error"] = "invalid_grant" }),
                _ => (404, new JsonObject { ["error"] = "not_found" }),
            };
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    private (int, JsonObject) Refresh()
    {
        Refreshes++;
        return (200, Issue());
    }

    private JsonObject Issue()
    {
        _refresh = "rt-" + ++_issued;
        var id = Owner is null ? "id-" + _issued
            : "h." + Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject { ["sub"] = "staff-1", ["custom:ownerId"] = Owner }.ToJsonString()))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".s";
        return new JsonObject { ["idToken"] = id, ["refreshToken"] = _refresh, ["expiresIn"] = ExpiresIn, ["accountId"] = "acc-1" };
    }

    public void Dispose() => _http.Close();
}
