namespace DravaTra.Print;

/// <summary>The newer printer settings of a document; null: not set, the printer's own behaviour.</summary>
public sealed record PrintDocV2Settings(
    PrintDocFallback? Fallback, bool? Beep, bool? Drawer, string? Cut, int? FeedTop, bool? Markup, int? PrepLead);
