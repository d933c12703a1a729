namespace Garvora.Orders.Signals;

/// <summary>The KDS live draft settings: whether the register streams the order being taken to the kitchen screens, and how often at most.</summary>
public sealed record KdsDraftConfig(bool Enabled, int DebounceMs);
