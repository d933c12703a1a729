namespace Garvora.Sync;

/// <summary>What the cashier can do with a journal command that needs attention.</summary>
public enum SyncAttentionAction { Retry, Acknowledge, Discard }
