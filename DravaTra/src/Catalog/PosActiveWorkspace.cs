namespace DravaTra.Catalog;

/// <summary>The workspace a register shows, how it was picked, and the ones the cashier may switch to.</summary>
/// <param name="Rejected">Boards passed over: another device's own profile, or a routed id the location does not have.</param>
/// <param name="TargetKey">The routing key that picked the board (<c>device:…</c>, <c>form:…</c>); null when no route did.</param>
public sealed record PosActiveWorkspace(PosWorkspace? Workspace, PosActiveWorkspace.Via Source, IReadOnlyList<PosActiveWorkspace.Option> Switchable,
    IReadOnlyList<string> Rejected, string? TargetKey = null)
{
    /// <summary>How the workspace was picked.</summary>
    public enum Via { None, Device, Launch, Routing, Form, Default, First }

    /// <summary>A workspace the cashier can switch to.</summary>
    public sealed record Option(string Id, string Label);

    /// <summary>No workspaces at the location.</summary>
    public static PosActiveWorkspace None { get; } = new(null, Via.None, [], []);

    /// <summary>The cashier can pick among two or more.</summary>
    public bool CanSwitch => Switchable.Count > 1;
}
