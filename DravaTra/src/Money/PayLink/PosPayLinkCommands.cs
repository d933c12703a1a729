namespace DravaTra.Money.PayLink;

/// <summary>The "send pay link" command's label and hint.</summary>
public static class PosPayLinkCommands
{
    public const string Send = "payLinkSend";

    /// <summary>The label; while a link waits, it says until when.</summary>
    public static string? Label(string id, PosPayLinkTexts t, string? waitingUntil) => id != Send ? null
        : waitingUntil is { Length: > 0 } time ? "🔗 " + PosPayLinkTexts.Fill(t.CommandWaiting, "time", time)
        : "🔗 " + t.Command;

    public static string? Hint(string id, PosPayLinkTexts t) => id == Send ? t.CommandHint : null;
}
