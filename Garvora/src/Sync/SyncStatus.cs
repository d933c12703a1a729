namespace Garvora.Sync;

/// <summary>
/// Counts of the journal for the status line: commands still to send, refused ones, money
/// commands of unknown outcome, commands of other people on this device, and whether sending
/// stopped for a new sign-in.
/// </summary>
public sealed record SyncStatus(int Waiting = 0, int Failed = 0, int UncertainFinancial = 0, int OthersWaiting = 0, bool AuthRequired = false);
