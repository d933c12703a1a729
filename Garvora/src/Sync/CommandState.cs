namespace Garvora.Sync;

/// <summary>
/// Where a journaled command stands. <see cref="Pending"/> waits its turn, <see cref="InFlight"/>
/// is being sent, <see cref="Deferred"/> waits for its next attempt after a failed send,
/// <see cref="Uncertain"/> is a money command whose send broke after leaving (the server may have
/// applied it) and <see cref="Recovering"/> is one being re-checked, <see cref="Failed"/> was
/// refused by the server, <see cref="QuarantineRequested"/> is set aside for the cashier to decide.
/// </summary>
public enum CommandState { Pending, InFlight, Deferred, Uncertain, Recovering, Failed, QuarantineRequested }
