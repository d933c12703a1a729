namespace Garvora.Core.Cache;

/// <summary>
/// What happened to the choice memory's scope: <c>shiftOpen</c>, <c>shiftClose</c>,
/// <c>location</c>, <c>workspace</c> or <c>operator</c>, with the new value.
/// </summary>
public sealed class PosChoiceMemoryEvent
{
    private PosChoiceMemoryEvent(string type, string? value) { Type = type; Value = value; }

    public string Type { get; }

    /// <summary>The new shift, location, workspace or operator id; null for a shift close or no workspace.</summary>
    public string? Value { get; }

    public static PosChoiceMemoryEvent ShiftOpen(string shiftId) => new("shiftOpen", shiftId);
    public static PosChoiceMemoryEvent ShiftClose() => new("shiftClose", null);
    public static PosChoiceMemoryEvent Location(string locationId) => new("location", locationId);
    public static PosChoiceMemoryEvent Workspace(string? workspaceId) => new("workspace", workspaceId);
    public static PosChoiceMemoryEvent Operator(string operatorId) => new("operator", operatorId);
}
