/*
 * Immutable records hold a session host's settings and its log entries, and the settings record
 * supplies fallbacks when its optional lists are null.
 */
using System;
using System.Collections.Generic;

namespace Garvora.RemoteSession.Host;

public sealed record HostConfig(
    string SessionId,
    string Scope,
    string App,
    long Deadline,
    IReadOnlyList<string>? DenyScreens = null,
    IReadOnlyList<string>? Addr = null)
{
    public IReadOnlyList<string> DenyScreensOrEmpty => DenyScreens ?? Array.Empty<string>();
    /// <summary>
    /// An Addr list that is given but empty is kept as it is and not replaced.
    /// </summary>
    public IReadOnlyList<string> AddrOrDefault => Addr ?? new[] { "tag", "pt" };
}

public sealed record LogEntry(long At, string Op, string Outcome,
                              string? Reason = null, string? Testid = null, string? Route = null);
