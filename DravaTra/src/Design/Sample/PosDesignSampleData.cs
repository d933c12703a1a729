namespace DravaTra.Design.Sample;

/// <summary>The sample ticket design mode shows instead of a real order: its lines.</summary>
public sealed record PosDesignSampleData(IReadOnlyList<PosDesignSampleData.Line> Ticket)
{
    /// <summary>A sample line: the menu item it stands for (empty: none), its name (empty: the caller names it), quantity and price.</summary>
    public sealed record Line(string ItemId, string Name, double Quantity, double Price);
}
