namespace DravaTra.Scan;

/// <summary>What a scan did: the text shown, its tone, whether something went into the ticket, and the code when nothing matched it.</summary>
public sealed record ScanFeedback(string Text, ScanTone Tone, bool Added = true, string? NotFoundCode = null);
