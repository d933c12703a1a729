namespace DravaTra.App.Design.Library;

/// <summary>One closed-vocabulary editor kind row: its id, whether it may be added
/// (<see cref="Enabled"/>), and — when greyed — the verbatim reason
/// (<see cref="Why"/>).</summary>
public sealed record PosDesignCbKind(string Kind, bool Enabled, string Why)
{
    /// <summary>Kebab tail shared with the item key / UIA AutomationId.</summary>
    public string Tail => Commands.PosDesignEditRules.Kebab(Kind);
}
