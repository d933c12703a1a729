namespace DravaTra.Taking;

/// <summary>The write-off as the cashier fills it in: the reason code, a note and whether the blank is printed.</summary>
public sealed record PosWriteoffDraft(string Reason, string Note, bool Print);
