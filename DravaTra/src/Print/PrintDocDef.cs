namespace DravaTra.Print;

/// <summary>
/// One printed document of the catalog: its kind (<c>pos.precheck</c>…), group, wording, the settings it offers
/// (<see cref="Has"/>), its blocks, the events that can print it by themselves, who routes it (<c>station</c>:
/// the kitchen stations; <c>document</c>: its own printer), the business verticals it belongs to (none: all)
/// and whether it may print on the fiscal register.
/// </summary>
public sealed record PrintDocDef(
    string Kind, string Group, PrintDocText Title, PrintDocText Hint, IReadOnlyList<string> Fields,
    IReadOnlyList<PrintDocBlockDef> Blocks, IReadOnlyList<string> Auto, string Routing, IReadOnlyList<string> Verticals,
    bool FiscalAllowed)
{
    public bool Has(string field) => Fields.Contains(field);

    public bool AllVerticals => Verticals.Count == 0;
}
