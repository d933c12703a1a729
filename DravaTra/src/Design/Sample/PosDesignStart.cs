using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Design.Sample;

/// <summary>
/// What a design session starts from: the location's file as read, the workspace and part edited, who edits, the
/// location, the file's ETag, and how the design is resolved for this screen.
/// </summary>
public sealed record PosDesignStart(JsonObject File, string Workspace, string Part, PosDesignContext Context, string LocationId,
    string? Etag, PosScreenDesignOptions View);
