namespace DravaTra.Autonomy;

/// <summary>How the journal's queue drains: commands waiting, drained per minute, time to empty, and whether it is stuck while online.</summary>
public sealed record DrainView(int Waiting, double? PerMinute, long? EmptyInMs, bool Stalled);
