using Garvora.Core.Models;

namespace DravaTra.App.Session;

/// <summary>The prompt shown when a scanned bill differs from the current one:
/// both bill summaries, the message text and the two button labels.</summary>
public sealed record BillMergeAsk(OrderSummary Scanned, OrderSummary Current,
    string Text, string MergeLabel, string OpenLabel);
