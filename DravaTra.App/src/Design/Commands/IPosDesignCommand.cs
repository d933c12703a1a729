using System.Text.Json.Nodes;

namespace DravaTra.App.Design.Commands;

/// <summary>A resolved authoring step: either the authored op, or, when nothing matched, a short
/// <see cref="Refuse"/> reason.</summary>
public sealed record PosDesignStep(JsonObject? Op, string? Refuse)
{
    /// <summary>The no-match sentinel.</summary>
    public static PosDesignStep None { get; } = new(null, null);

    /// <summary>True when the step resolved to an authoring op.</summary>
    public bool Enabled => Op is not null;
}

/// <summary>A move target: the target zone plus the resolved move step.
/// <see cref="PadFull"/> marks a target that fills the zone.</summary>
public sealed record PosDesignMoveTarget(string Zone, PosDesignStep Step, bool PadFull = false);

/// <summary>A set-size row: the size keyword, the resolved edit, and whether it is the current
/// size.</summary>
public sealed record PosDesignSizeChoice(string Size, PosDesignStep Step, bool Current);

/// <summary>A remove row: the zone it sits on, its index within that zone, and the authored
/// op. <see cref="Tail"/> is the wire index form (<c>primary-0</c>).</summary>
public sealed record PosDesignSlot(string Zone, int Index, JsonObject Op)
{
    /// <summary>The wire index form (<c>primary-0</c>).</summary>
    public string Tail => PosDesignEditRules.Kebab(Zone) + "-"
        + Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
