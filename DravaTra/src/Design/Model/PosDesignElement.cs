namespace DravaTra.Design.Model;

/// <summary>
/// An element a design can place: its kind (<c>command</c>, <c>block</c>, <c>chip</c>), the zone it stands in by
/// default and the zones it may stand in, whether it handles money (larger targets, never folded into a menu), whether
/// it can never be hidden, the row block it belongs to, the window it belongs to (null: the sale screen) and the
/// catalogue revision that brought it.
/// </summary>
public sealed record PosDesignElement(string Id, string Kind, string DefaultZone, IReadOnlyList<string> Zones,
    bool Money = false, bool Required = false, string? Row = null, string? Window = null, int Since = 1)
{
    public bool IsWindowElement => Window is not null;
}
