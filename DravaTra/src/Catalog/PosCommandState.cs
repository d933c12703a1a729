namespace DravaTra.Catalog;

/// <summary>A command as a screen shows it now: whether it can run and the count on its badge (0: none).</summary>
public sealed record PosCommandState(string Id, bool Enabled, int Badge = 0);
