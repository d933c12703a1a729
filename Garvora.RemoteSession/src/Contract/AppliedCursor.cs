/*
 * Immutable position made of epoch, snapshot and sequence; two instances are equal only when all
 * three match.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record AppliedCursor(int Epoch, string Snap, int Seq);
