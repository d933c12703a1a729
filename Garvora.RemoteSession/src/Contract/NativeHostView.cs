/*
 * Groups a host's gate state, scope, screen, focus and UI nodes into one immutable record, several
 * members nullable.
 */
using System.Collections.Generic;

namespace Garvora.RemoteSession.Contract;

public sealed record NativeHostView(
    HostGateState Gate,
    string Scope,
    int W,
    int H,
    IReadOnlyList<string>? Addr,
    string? Screen,
    IReadOnlyList<string>? DenyScreens,
    bool AtRoot,
    string? Focus,
    IReadOnlyList<UiNode>? Nodes);
