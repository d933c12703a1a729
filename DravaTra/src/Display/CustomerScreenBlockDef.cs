namespace DravaTra.Display;

/// <summary>
/// A block of the customer screen's ticket: its id, whether it can never be hidden, whether it is on by default, where
/// it goes in the order by default (<c>start</c>, <c>beforeTotal</c>, <c>end</c>), whether it takes part in the order
/// at all, and the phases it shows in.
/// </summary>
public sealed record CustomerScreenBlockDef(string Id, bool Required, bool DefaultOn, string DefaultPlace, bool Orderable,
    IReadOnlyList<string> Phases);
