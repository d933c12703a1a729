/*
 * Immutable record pairing two time strings, At and Local.
 */
namespace DravaTra.Paper;

public sealed record SnapshotTime(string At, string Local);
