namespace DravaTra.Design.Session;

/// <summary>How one zone fits its place on screen: the elements shown and those that did not fit, each in the zone's order.</summary>
public sealed record PosDesignZoneFit(string Zone, IReadOnlyList<string> Visible, IReadOnlyList<string> Overflow)
{
    public int Shown => Visible.Count;

    public int Total => Visible.Count + Overflow.Count;
}
