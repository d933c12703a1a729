namespace DravaTra.Money.FiscalFirst;

/// <summary>The "payment received" command of a fiscal-first sale: its label and hint.</summary>
public static class PosFiscalFirstCommands
{
    public const string PayConfirmReceived = "payConfirmReceived";

    public static string? Label(string id, PosFiscalFirstTexts t) => id == PayConfirmReceived ? "✅ " + t.Command : null;

    public static string? Hint(string id, PosFiscalFirstTexts t) => id == PayConfirmReceived ? t.CommandHint : null;
}
