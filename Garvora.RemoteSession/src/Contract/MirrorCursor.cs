/*
 * Immutable position holding epoch, snapshot, that snapshot's end sequence and the sent sequence.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record MirrorCursor(int Epoch, string Snap, int SnapEndSeq, int SentSeq);
