using System.Text.Json.Nodes;

namespace DravaTra.Design.Look;

/// <summary>
/// What a choice's view is decided from: the choice's id, its look as the design stores it, the styles this surface
/// supports, how its zone draws, and whether a split or the pinned row fits (null: not measured yet).
/// </summary>
public sealed class PosChoiceViewInput(string id)
{
    public string Id { get; } = id;
    public JsonNode? Look { get; init; }
    public IReadOnlyCollection<string> Supports { get; init; } = [];
    public string ZoneRender { get; init; } = "row";
    public bool? FitsSplit { get; init; }
    public bool? FitsPinned { get; init; }
}
