namespace DravaTra.Design.Look;

/// <summary>
/// How a list is drawn under a design: its view, fields in order (<see cref="Columns"/>), sort, density and row height,
/// and whether this is today's list (nothing saved for it).
/// </summary>
public sealed record PosListLook(string View, IReadOnlyList<PosListLook.Column> Columns, string Sort, string Density, double RowHeight, bool Today)
{
    /// <summary>A shown field: its id and whether the list requires it.</summary>
    public sealed record Column(string Id, bool Required);

    public IEnumerable<string> FieldIds => Columns.Select(c => c.Id);

    public bool Shows(string field) => Columns.Any(c => c.Id == field);
}
