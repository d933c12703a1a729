using DravaTra.App.Design.Commands;

namespace DravaTra.App.Design.ServiceWindows;

//One tile's row: its zone, its commands and its current icon and label.
public sealed record PosWindowRow(string Id, string Zone, bool Shown, bool Required, bool Money, bool Vertical, PosDesignStep Toggle, PosDesignStep Up, PosDesignStep Down, IReadOnlyList<PosDesignMoveTarget> Moves, IReadOnlyList<PosDesignSizeChoice> Sizes, PosDesignStep Icon, PosDesignStep Label, string CurrentIcon, string CurrentLabel)
{
    //Its action's kebab tail.
    public string Tail => PosDesignEditRules.Kebab(Id);

    //Whether any destination offers an enabled move.
    public bool CanMove => Moves.Any(m => m.Step.Enabled);

    //Whether the row has any look to tune.
    public bool HasLook => Sizes.Count > 0 || Icon.Enabled || Label.Enabled;
}

//One zone's group: its zone, whether it holds the hidden tiles, and its rows.
public sealed record PosWindowGroup(string Zone, bool Hidden, IReadOnlyList<PosWindowRow> Rows)
{
    //Its list region's id: the zone in kebab form after the prefix.
    public string AutomationId => Hidden ? "pos-dm-list-hidden" : "pos-dm-list-zone-" + PosDesignEditRules.Kebab(Zone);
}
