/*
 * Immutable set of timing, pause and lease values plus both cursors; UnackedSince may be null.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record HostGateState(long Now, bool Paused, long LeaseUntil, long Deadline, bool ActiveOnce, long GraceUntil, long HoldUntil, MirrorCursor Mirror, AppliedCursor Applied, long? UnackedSince);
