namespace DravaTra.Service.KitchenPause;

/// <summary>
/// The kitchen's pause at a location as the cloud holds it: orders stopped (<see cref="Paused"/>) or slowed by
/// <see cref="ExtraPrepMinutes"/>, until <see cref="UntilAt"/> (null: until resumed by hand).
/// </summary>
public sealed record PauseState(bool Paused, int ExtraPrepMinutes, DateTimeOffset? UntilAt, string? Reason);
