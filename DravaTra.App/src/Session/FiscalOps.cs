namespace DravaTra.App.Session;

/// <summary>One row of the last-result transcript panel.</summary>
public sealed record FiscalOpLine(FiscalOpTone Tone, string Text, FiscalFailureGuide? Guide = null);

/// <summary>Shift/last-Z header state.</summary>
public sealed record FiscalStatusView(string Shift, string LastZ, bool ReceiptOpen, bool ShiftExpired);
