using System.Collections.Generic;

namespace DravaTra.App.Design.Library;

/// <summary>One library group: its id + ordered entries. Pure.</summary>
public sealed record PosDesignLibGroup(string Id, IReadOnlyList<PosDesignLibItem> Items)
{
    /// <summary>UIA automation id: pos-dm-lib-group-{kebab(id)}.</summary>
    public string AutomationId => "pos-dm-lib-group-" + Commands.PosDesignEditRules.Kebab(Id);
}
