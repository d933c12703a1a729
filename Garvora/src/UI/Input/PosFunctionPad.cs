namespace Garvora.UI.Input;

/// <summary>The function pad of the taking screen: its grid, the slot of the screen it renders in, and whether its keys are large.</summary>
public sealed record PosFunctionPad(int Cols, int Rows, string Slot, bool Large = false)
{
    /// <summary>The slots a pad can stand in: above the ticket total, above the catalogue, under the category bar.</summary>
    public static readonly IReadOnlyList<string> Slots = ["aboveTicketDock", "aboveCatalog", "belowCategories"];

    /// <summary>The slot the pad is drawn in; an unknown saved slot falls back to the first one.</summary>
    public string RenderSlot => Slots.Contains(Slot) ? Slot : Slots[0];

    /// <summary>The keys' own labels and icons by command id (the pad's <c>keys</c>); a null part keeps the command's.</summary>
    public IReadOnlyDictionary<string, (string? Label, string? Icon)> Keys { get; init; } = new Dictionary<string, (string? Label, string? Icon)>();
}
