/*
 * Immutable record of a snapshot, last sequence number and an optional error that is null when
 * omitted.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record AckBody(string Snap, int LastSeq, string Err = null);
