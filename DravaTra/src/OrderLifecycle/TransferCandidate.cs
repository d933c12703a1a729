namespace DravaTra.OrderLifecycle;

/// <summary>A table a bill can be moved to; <see cref="Busy"/> when another open bill already sits there.</summary>
public sealed record TransferCandidate(string CodeId, string Name, bool Busy);
