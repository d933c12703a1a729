using System.Text.Json.Nodes;

namespace DravaTra.Design.Session;

/// <summary>
/// A design session's edits as they are kept until written: the location, workspace and part, the ops in order, when
/// and on which device the edit began, the workspace revision it began from, and where a save goes (<c>device</c> or
/// <c>workspace</c>; null while it is only kept).
/// </summary>
public sealed record PosDesignDraft(string? LocationId, string Workspace, string Part, IReadOnlyList<JsonObject> Ops, string StartedAt,
    string? DeviceId, int? BaseRev)
{
    public string? SavedTarget { get; init; }
}
