namespace DravaTra.Hotel;

/// <summary>A card hold written to the journal before the terminal is asked, so an interrupted hold is resumed instead of placed twice.</summary>
public sealed record PendingHold(string OpId, string FolioId, long AmountMinor, string Currency, string At, string? DeviceId, string? Vendor);
