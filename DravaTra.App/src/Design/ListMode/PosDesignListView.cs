namespace DravaTra.App.Design.ListMode;

// One list slot, a zone header or an element row, the group's rows flattened for the
// virtualised list panel.
public readonly record struct PosDesignListEntry(int Group, PosDesignListRow? Row)
{
    /// <summary>
    /// A header slot carries no row.
    /// </summary>
    public bool IsHeader => Row is null;
}

// One zone's fit bar: the shown count against the total.
public readonly record struct PosDesignZoneFitView(int Shown, int Total)
{
    /// <summary>
    /// For example, 3 shown of 5 warns, and 5 of 5 does not.
    /// </summary>
    public bool Warn => Shown < Total;
}
