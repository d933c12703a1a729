/*
 * Immutable outcome string with optional Reason and Target, both null unless supplied.
 */
namespace Garvora.RemoteSession.Contract;
public sealed record Verdict(string Outcome, string Reason = null, string Target = null);
