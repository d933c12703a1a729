using System.Collections.Generic;
using System.Linq;
using DravaTra.App.Design.Commands;

namespace DravaTra.App.Design.ListMode;

// One ladder row's state, derived from the list (ADR 0030).
public sealed record PosDesignListRow(
    string Id,
    string Zone,
    bool Shown,
    int Index,
    int Count,
    PosDesignTargetKind Kind,
    bool Required,
    bool Money,
    PosDesignStep Toggle,
    PosDesignStep Up,
    PosDesignStep Down,
    IReadOnlyList<PosDesignMoveTarget> Moves,
    bool Overflow,
    bool OverflowPad,
    double? SmallMm)
{
    // The path tail: the person-facing path is "Zone / kebab", so a token collision across
    // zones still shows which address the pair drives.
    public string Tail => PosDesignEditRules.Kebab(Id);

    // A move is possible when some move target's step is enabled or its pad is full. When not,
    // the first refusal among the targets explains why.
    public bool CanMove =>
        Moves.Any(m => m.Step.Enabled || m.PadFull);

    /// <summary>
    /// This is also null when there are no targets or none of them gives a refusal.
    /// </summary>
    public string? MoveRefuse =>
        CanMove ? null : Moves.Select(m => m.Step.Refuse).FirstOrDefault(r => r is not null);
}

// One zone's group of rows with its fit bar, or the hidden group.
public sealed record PosDesignListGroup(
    string Zone,
    bool Hidden,
    IReadOnlyList<PosDesignListRow> Rows,
    PosDesignZoneFitView Fit)
{
    // The automation id of the group header row (and its jump button, "…-go-…").
    public string AutomationId => Hidden
        ? "pos-dm-list-hidden"
        : "pos-dm-list-zone-" + PosDesignEditRules.Kebab(Zone);

    /// <summary>
    /// The hidden group uses "hidden" in place of a zone name, as AutomationId does.
    /// </summary>
    public string JumpId => "pos-dm-list-zone-go-" + (Hidden ? "hidden" : PosDesignEditRules.Kebab(Zone));
}
