using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Net;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Host;
using Garvora.RemoteSession.Transport;
using static Garvora.RemoteSession.Contract.Rs;

namespace Garvora.RemoteSession.Coordinator;

// The host-side coordinator: offer / current-request / accept / decline / wait / wait:end /
// session:end / session:extend / session poll / log. Bearer token read just before use.
// THROWS RemoteHttpException — never fails open.
public sealed partial class RemoteCoordinator : IRemoteCoordinatorApi
{
	private readonly RemoteEndpoints ep;
	private readonly AuthHttp http;

	// The delay before a retry, an injectable seam (defaults to Task.Delay).
	private readonly Func<TimeSpan, CancellationToken, Task> _delay;

	public RemoteCoordinator(RemoteEndpoints endpoints, AuthHttp http,
		Func<TimeSpan, CancellationToken, Task>? delay = null)
	{
		ep = endpoints; this.http = http;
		_delay = delay ?? ((t, c) => Task.Delay(t, c));
	}

	/// <summary>The desktop factory: endpoints derived from a real SessionManager + the host's
	/// AuthHttp.</summary>
	public static RemoteCoordinator ForSession(Auth.Session.SessionManager session, AuthHttp http)
		=> new(SessionEndpoints.For(session), http);

	/// <summary>offer: posts the host and parses the match result.</summary>
	public async Task<MatchResult> OfferAsync(HostInfo host, CancellationToken ct = default)
		=> ParseMatch(await CallAsync(HttpMethod.Post, "/remote/offer", new JsonObject { ["host"] = HostJson(host) }, true, ct).ConfigureAwait(false));

	/// <summary>current-request: the pending request (null when nothing pending).</summary>
	public async Task<IncomingRequest?> CurrentRequestAsync(CancellationToken ct = default)
		=> ParseRequest(J.Get(await CallAsync(HttpMethod.Get, "/remote/requests/current", null, true, ct).ConfigureAwait(false), "request"));

	/// <summary>accept(requestId, rev, host).</summary>
	public async Task<MatchResult> AcceptAsync(HostInfo host, string requestId, int rev, CancellationToken ct = default)
		=> ParseMatch(await CallAsync(HttpMethod.Post, "/remote/offer", new JsonObject
		{
			["requestId"] = requestId, ["rev"] = rev, ["host"] = HostJson(host)
		}, true, ct).ConfigureAwait(false));

	/// <summary>decline. A malformed id is a no-op.</summary>
	public async Task DeclineAsync(string requestId, int rev, CancellationToken ct = default)
	{
		if (!RequestId.IsMatch(requestId)) return;
		await CallAsync(HttpMethod.Post, "/remote/requests/" + requestId + "/decline",
			new JsonObject { ["rev"] = rev }, true, ct).ConfigureAwait(false);
	}

	/// <summary>wait. A malformed waitId fails locally.</summary>
	public async Task<MatchResult> WaitForAsync(string waitId, CancellationToken ct = default)
	{
		if (!WaitId.IsMatch(waitId)) throw new RemoteHttpException("bad_request", 400, null);
		return ParseMatch(await CallAsync(HttpMethod.Get, "/remote/wait/" + waitId, null, true, ct).ConfigureAwait(false));
	}

	/// <summary>wait:end (idempotent).</summary>
	public Task EndWaitAsync(string waitId, CancellationToken ct = default)
		=> CallAsync(HttpMethod.Post, "/remote/end", new JsonObject { ["waitId"] = waitId }, true, ct);

	/// <summary>session:end.</summary>
	public Task EndSessionAsync(string sessionId, CancellationToken ct = default)
		=> CallAsync(HttpMethod.Post, "/remote/end?as=host", new JsonObject { ["sessionId"] = sessionId }, true, ct);

	/// <summary>session:extend; not idempotent.</summary>
	public async Task<RemoteSessionInfo> ExtendAsync(string sessionId, CancellationToken ct = default)
	{
		var root = await CallAsync(HttpMethod.Post, "/remote/extend?as=host",
			new JsonObject { ["sessionId"] = sessionId }, false, ct).ConfigureAwait(false);
		return ParseSession(J.Get(root, "session")) ?? throw new RemoteHttpException("internal", 200, null);
	}

	/// <summary>session/:id (state poll). A malformed id fails locally.</summary>
	public async Task<RemoteSessionInfo> SessionAsync(string sessionId, CancellationToken ct = default)
	{
		if (!SessionId.IsMatch(sessionId)) throw new RemoteHttpException("bad_request", 400, null);
		var root = await CallAsync(HttpMethod.Get, $"/remote/session/{sessionId}?as=host", null, true, ct).ConfigureAwait(false);
		return ParseSession(J.Get(root, "session")) ?? throw new RemoteHttpException("internal", 200, null);
	}

	/// <summary>session/:id/log — posts the host's interaction log; not idempotent. An empty batch
	/// or a malformed id is a no-op.</summary>
	public async Task LogAsync(string sessionId, IReadOnlyList<LogEntry> entries, CancellationToken ct = default)
	{
		if (entries.Count == 0 || !SessionId.IsMatch(sessionId)) return;
		await CallAsync(HttpMethod.Post, $"/remote/session/{sessionId}/log?as=host",
			LogBody(entries), false, ct).ConfigureAwait(false);
	}

	/// <summary>The log BODY: at/op/outcome always; reason and route only when non-null; testid
	/// only when 1..128 characters long.</summary>
	public static JsonObject LogBody(IReadOnlyList<LogEntry> entries)
	{
		var arr = new JsonArray();
		foreach (var e in entries)
		{
			var o = new JsonObject { ["at"] = e.At, ["op"] = e.Op, ["outcome"] = e.Outcome };
			if (e.Reason is not null) o["reason"] = e.Reason;
			if (e.Testid is { Length: >= 1 and <= 128 }) o["testid"] = e.Testid;
			if (e.Route is not null) o["route"] = e.Route;
			arr.Add(o);
		}
		return new JsonObject { ["entries"] = arr };
	}

	// ---- the bearer round-trip ----

	private async Task<JsonElement?> OnceAsync(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
	{
		var token = await ep.Token(ct!).ConfigureAwait(false);
		if (string.IsNullOrWhiteSpace(token)) throw new RemoteHttpException("unauthorized", 401, null);
		var apiBase = await ep.ApiBase(ct!).ConfigureAwait(false);
		if (string.IsNullOrWhiteSpace(apiBase)) throw new RemoteHttpException("network", 0, null);
		var origin = (await ep.Origin(ct!).ConfigureAwait(false))?.Trim().TrimEnd('/');
		var extra = new Dictionary<string, string> { ["Cache-Control"] = "no-store" };
		if (!string.IsNullOrWhiteSpace(origin) && (origin!.StartsWith("https://", StringComparison.Ordinal)
			|| origin.StartsWith("http://", StringComparison.Ordinal))) extra["Origin"] = origin;
		var content = method == HttpMethod.Get ? null : Encoding.UTF8.GetBytes(body is null ? "{}" : RsJson.Text(body));
		AuthReply r;
		try
		{
			r = await http.SendAsync(method, apiBase.TrimEnd('/') + path, content,
				content is null ? null : "application/json", token, extra, ct!).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested)
		{
			throw; // a deliberate teardown cancel, never a countable error
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// any other failure of the send is a transport failure for the host, never a raw throw.
			throw new RemoteHttpException("network", 0, null);
		}
		var root = r.Body.Length == 0 ? null : RsJson.Parse(Encoding.UTF8.GetString(r.Body));
		if (r.Status is < 200 or > 299)
		{
			var code = J.Str(J.Get(root, "error")) ?? (r.Status == 401 ? "unauthorized" : "internal");
			int? retry = J.Get(root, "retryAfterSec") is { } rs && J.Num(rs) is not null ? J.Int(rs)
				: (int.TryParse(r.Header("Retry-After"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ra) ? ra : null);
			throw new RemoteHttpException(code, r.Status, retry);
		}
		return root;
	}

	// ---- parsers ----

	/// <summary>A null/non-object root, a missing/unknown status, a waiting without a valid waitId,
	/// or a matched without a valid session or handle each throw `internal` HTTP-200.</summary>
	public static MatchResult ParseMatch(JsonElement? e, Func<long>? wallNow = null)
	{
		if (!J.IsObj(e)) throw new RemoteHttpException("internal", 200, null);
		switch (J.Str(J.Get(e, "status")))
		{
			case "waiting":
				var waitId = J.Str(J.Get(e, "waitId"));
				if (waitId is null || !WaitId.IsMatch(waitId)) throw new RemoteHttpException("internal", 200, null);
				var now = wallNow?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				return new MatchResult.Waiting(waitId, ParseTime(J.Str(J.Get(e, "expiresAt"))) ?? now + 120_000L);
			case "matched":
				var session = ParseSession(J.Get(e, "session"));
				if (session is null) throw new RemoteHttpException("internal", 200, null);
				var handle = J.Str(J.Get(e, "handle"));
				if (handle is null || !Handle.IsMatch(handle)) throw new RemoteHttpException("internal", 200, null);
				return new MatchResult.Matched(session, handle);
			case "expired":
				return new MatchResult.Expired();
			case "cancelled":
				return new MatchResult.Cancelled();
			default:
				throw new RemoteHttpException("internal", 200, null);
		}
	}

	public static JsonObject HostJson(HostInfo host)
	{
		var o = new JsonObject { ["kind"] = host.Kind };
		if (host.Platform is not null) o["platform"] = host.Platform;
		if (host.App is not null) o["app"] = host.App;
		if (host.Version is not null) o["version"] = host.Version;
		return o;
	}

	/// <summary>The pending request; null on any bad shape (the host treats null as none).</summary>
	public static IncomingRequest? ParseRequest(JsonElement? e)
	{
		if (!J.IsObj(e)) return null;
		var id = J.Str(J.Get(e, "id"));
		if (id is null || !RequestId.IsMatch(id)) return null;
		var rev = J.Get(e, "rev");
		if (rev is null || J.Num(rev) is null || J.Int(rev) < 1) return null;
		if (ParseTime(J.Str(J.Get(e, "expiresAt"))) is not { } expiresAt) return null;
		var op = J.Get(e, "operator");
		var firm = J.Str(J.Get(op, "firm"));
		var scope = J.Str(J.Get(e, "scope"));
		var relation = J.Str(J.Get(e, "relation")) ?? "root";
		return new IncomingRequest(id, J.Int(rev), J.Str(J.Get(op, "name")) ?? "", J.Str(J.Get(op, "kind")) ?? "partner",
			firm, In(Scopes, scope) ? scope! : "read",
			relation, J.Bool(J.Get(e, "self")) ?? false, expiresAt);
	}

	public static RemoteSessionInfo? ParseSession(JsonElement? e)
	{
		if (!J.IsObj(e)) return null;
		var id = J.Str(J.Get(e, "id"));
		if (id is null || !SessionId.IsMatch(id)) return null;
		var op = J.Get(e, "operator");
		var host = J.Get(e, "host");
		var scope = J.Str(J.Get(e, "scope"));
		var relation = J.Str(J.Get(e, "relation")) ?? "root";
		return new RemoteSessionInfo(id, J.Str(J.Get(e, "state")) ?? "matched", J.Str(J.Get(e, "endReason")),
			In(Scopes, scope) ? scope! : "read", relation, J.Str(J.Get(op, "name")) ?? "",
			J.Str(J.Get(op, "kind")) ?? "partner", J.Str(J.Get(op, "firm")),
			ParseTime(J.Str(J.Get(e, "expiresAt"))) ?? 0, ParseTime(J.Str(J.Get(e, "capAt"))) ?? 0,
			J.IsObj(host)
				? new HostInfo(J.Str(J.Get(host, "kind")) ?? "web", J.Str(J.Get(host, "platform")),
					J.Str(J.Get(host, "app")), J.Str(J.Get(host, "version")))
				: null);
	}

	/// <summary>RFC3339 UTC (optional .SSS fraction) → epoch ms; null on any non-matching string.</summary>
	public static long? ParseTime(string? s)
	{
		if (s is null || !Rfc3339Utc.IsMatch(s)) return null;
		var dot = s.IndexOf('.'); // \.\d{3}Z
		var baseNoMs = dot >= 0 ? s[..dot] : s[..^1]; // strip to UTC seconds
		if (!DateTime.TryParseExact(baseNoMs, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture,
			DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dt)) return null;
		var ms = dot >= 0 ? int.Parse(s[(dot + 1)..^1].PadRight(3, '0')[..3], CultureInfo.InvariantCulture) : 0;
		return new DateTimeOffset(dt, TimeSpan.Zero).ToUnixTimeMilliseconds() + ms;
	}
}

/// <summary>Auth-transport factory for the desktop session.</summary>
public static class SessionEndpoints
{
	public static RemoteEndpoints For(Garvora.Auth.Session.SessionManager s) => new(
		async ct => (await s.BrandAsync(ct).ConfigureAwait(false)).ApiBase,
		_ => Task.FromResult(s.WsUrl),
		ct => s.CurrentIdTokenAsync(ct),
		async ct => (await s.BrandAsync(ct).ConfigureAwait(false)).AdminWebBase,
		() => s.CurrentCircuit == Garvora.Core.Config.BrandCircuit.Yc);
}
