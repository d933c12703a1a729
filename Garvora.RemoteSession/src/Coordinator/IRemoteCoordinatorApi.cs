/*
 * Asynchronous contract for the coordinator service. It covers offering a host and waiting for a
 * match, ending waits and sessions, extending or reading session info, and sending log entries. It
 * also covers reading, accepting or declining the current incoming request. Accept and decline
 * identify the request by both its id and its rev.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.RemoteSession.Coordinator;

/// <summary>协调服务接口（注入边）：测试可换伪实现。</summary>
public interface IRemoteCoordinatorApi
{
    Task<MatchResult> OfferAsync(Contract.HostInfo host, CancellationToken ct = default);
    Task<MatchResult> WaitForAsync(string waitId, CancellationToken ct = default);
    Task EndWaitAsync(string waitId, CancellationToken ct = default);
    Task EndSessionAsync(string sessionId, CancellationToken ct = default);
    Task<RemoteSessionInfo> ExtendAsync(string sessionId, CancellationToken ct = default);
    Task<RemoteSessionInfo> SessionAsync(string sessionId, CancellationToken ct = default);
    Task LogAsync(string sessionId, IReadOnlyList<Host.LogEntry> entries, CancellationToken ct = default);
    Task<IncomingRequest> CurrentRequestAsync(CancellationToken ct = default);
    Task<MatchResult> AcceptAsync(Contract.HostInfo host, string requestId, int rev, CancellationToken ct = default);
    Task DeclineAsync(string requestId, int rev, CancellationToken ct = default);
}
