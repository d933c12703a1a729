namespace Garvora.Print.Bridge;

/// <summary>
/// What a bridge printer can do for a document's settings (from the bridge's device list): the
/// small font, the printer's font B, and how many copies it prints in one job (1 when each copy is
/// a job of its own).
/// </summary>
public sealed record PrintDocPrinterCaps(bool SmallFont, bool FontB, int MaxCopies);
