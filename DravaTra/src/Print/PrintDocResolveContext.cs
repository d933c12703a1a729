using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>
/// Where a print document is resolved for: the register's workspace and device (the narrower
/// levels that may override the master settings), one-time settings laid on top, and the
/// workspace page when one is open.
/// </summary>
public sealed record PrintDocResolveContext(string? WorkspaceId, string? DeviceId, JsonObject? OneTime = null, string? PageId = null);
