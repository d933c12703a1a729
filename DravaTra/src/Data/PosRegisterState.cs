namespace DravaTra.Data;

/// <summary>Whether this register is in service: nothing set, a remote lock active, or retired.</summary>
public enum PosRegisterState { None, Active, Retired }

/// <summary>Who locked or retired the register, when (ISO) and why.</summary>
public sealed record PosRegisterMark(string? At, string? ByName, string? Reason);

/// <summary>The "out of service" screen: the register's state and its mark.</summary>
public sealed record PosRegisterScreen(PosRegisterState State, PosRegisterMark? Mark)
{
    public static PosRegisterScreen None { get; } = new(PosRegisterState.None, null);
}

/// <summary>
/// What this register reports of itself to the location's registers list: its id and name, the
/// station id while it works offline, who holds the open cash shift, its device report, the
/// workspaces it keeps, the state of the location's settings on it, and its update report.
/// </summary>
public sealed record PosRegisterSelf(string DeviceId, string? Title, string? Autonomy, string? Holder,
    System.Text.Json.Nodes.JsonObject? Report, IReadOnlyCollection<string>? Kept, string? Settings,
    System.Text.Json.Nodes.JsonObject? Update);
