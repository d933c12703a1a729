namespace Garvora.Sync;

/// <summary>One journal command on the attention bar: its line of text and the one action offered for it.</summary>
public sealed record SyncAttentionItem(SyncQueueItem Item, string Text, SyncAttentionAction Action, string ActionLabel, string ActionTestId);
