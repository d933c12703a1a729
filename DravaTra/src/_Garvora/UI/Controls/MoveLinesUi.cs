using DravaTra.Host;

namespace Garvora.UI.Controls;

/// <summary>The move-lines sheet's state: the lines that can move, the targets, loading and busy, and an error.</summary>
public sealed record MoveLinesUi
{
    public bool Loading { get; init; }
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public IReadOnlyList<MovableLine> Lines { get; init; } = [];
    public MoveTargets Targets { get; init; } = MoveTargets.None;
}
