namespace DravaTra.Host;

/// <summary>
/// A line note while the cashier edits it: the preset phrases ticked (as chips) and the free text typed. The note is
/// stored as one string — the ticked presets in their list order, then the free text, joined with ", ".
/// </summary>
public sealed record LineNoteDraft(IReadOnlySet<string> Selected, string Free)
{
    private const string Separator = ", ";

    /// <summary>Splits a stored note: the parts equal to a preset are ticked, the rest stays free text.</summary>
    public static LineNoteDraft Parse(string? note, IReadOnlyList<string> presets)
    {
        var selected = new HashSet<string>(StringComparer.Ordinal);
        var free = new List<string>();
        foreach (var raw in (note ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            if (presets.Contains(raw) && selected.Add(raw)) continue;
            free.Add(raw);
        }
        return new LineNoteDraft(selected, string.Join(Separator, free));
    }

    /// <summary>Ticks or unticks a preset.</summary>
    public LineNoteDraft Toggle(string preset)
    {
        var next = new HashSet<string>(Selected, StringComparer.Ordinal);
        if (!next.Remove(preset)) next.Add(preset);
        return this with { Selected = next };
    }

    /// <summary>The note to store; empty when nothing is ticked or typed.</summary>
    public string Compose(IReadOnlyList<string> presets) =>
        string.Join(Separator, presets.Where(Selected.Contains).Append((Free ?? "").Trim()).Where(s => s.Length > 0));
}
