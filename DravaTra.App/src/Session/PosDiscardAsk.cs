using System.Globalization;
using DravaTra.App.Strings;
using Garvora.UI.Localization;

namespace DravaTra.App.Session;

/// <summary>
/// The wording for the questions the touch POS asks before it throws anything
/// away: the titles, the parts of the sign-out message, the cancel label and
/// the row labels.
/// <list type="bullet">
/// <item><c>{n}</c> in <see cref="SignOutLines"/> and <see cref="SignOutQueued"/>
/// is the count.</item>
/// <item><c>{name}</c> in <see cref="RemoveLine"/> is the line that a row removes.</item>
/// </list>
/// Placeholders are filled through <see cref="Fill"/>.
/// </summary>
public sealed record PosDiscardAskTexts(
    string NewOrderTitle = "Start a new order?",
    string SignOutTitle = "Sign out of the register?",
    string SignOutLines = "The ticket in progress ({n} items) will be lost. Nothing has been sent to the kitchen.",
    string SignOutQueued = "{n} operations have not been sent yet. They stay on this device and will be sent after the next sign-in.",
    string SignOutShift = "The cash shift stays open.",
    string Stay = "Back to the ticket",
    string Decrease = "Decrease quantity",
    string Increase = "Increase quantity",
    string RemoveLine = "Remove: {name}")
{
    /// <summary>English, and the fallback.</summary>
    public static readonly PosDiscardAskTexts En = Of("en");

    /// <summary>The wording for <paramref name="lang"/>: English for an empty
    /// key or <c>en</c>, otherwise the strings table's entries for that
    /// language.</summary>
    public static PosDiscardAskTexts For(string lang) =>
        GarvoraLanguage.Key(lang) switch
        {
            "" or "en" => En,
            var key => Of(key),
        };

    private static PosDiscardAskTexts Of(string language)
    {
        // Every field comes from the strings table for this language, including English through
        // the static En.
        string T(string key) => PosAppStrings.Table.Get(key, language);
        // Arguments are positional and all strings, so they must follow the record's parameter
        // order; a swapped key would show the wrong wording without any error.
        return new PosDiscardAskTexts(
            T("WinAskNewOrderTitle"),
            T("WinAskSignOutTitle"),
            T("WinAskSignOutLines"),
            T("WinAskSignOutQueued"),
            T("WinAskSignOutShift"),
            T("WinAskStay"),
            T("WinTouchDecrease"),
            T("WinTouchIncrease"),
            T("WinTouchRemoveLine"));
    }

    /// <summary>Substitutes one <c>{key}</c> placeholder with an ordinal
    /// replace.</summary>
    public static string Fill(string template, string key, string value)
        => template.Replace("{" + key + "}", value);

    /// <summary>
    /// The row's accessible name for removing the line <paramref name="lineName"/>.
    /// </summary>
    public string RemoveLineName(string lineName) => Fill(RemoveLine, "name", lineName);
}

/// <summary>
/// The rule that decides whether discarding the ticket must ask, and the
/// words that go with the question.
/// </summary>
public static class PosDiscardAsk
{
    /// <summary>The lines on the taking surface, counted only while the
    /// surface is active; otherwise zero.</summary>
    public static int UnsentLines(DravaTra.Controller.TakingUi? taking)
        => taking is { Active: true } surface ? surface.UnsentCount : 0;

    /// <summary>
    /// Whether <c>New order</c> must ask at all: only when there are unsent
    /// lines to lose.
    /// </summary>
    public static bool NewOrderAsks(DravaTra.Controller.TakingUi? taking) => UnsentLines(taking) > 0;

    /// <summary>
    /// The sign-out message: the unsent lines, the open shift and the queued
    /// operations, each only where it applies, separated by blank lines.
    /// </summary>
    public static string SignOutMessage(PosDiscardAskTexts tx, int unsentLines, bool shiftOpen, int queued)
    {
        // At most three parts are ever added, so the capacity is never exceeded.
        var parts = new List<string>(3);
        // Zero or a negative count adds no part.
        if (unsentLines > 0)
            parts.Add(PosDiscardAskTexts.Fill(tx.SignOutLines, "n", unsentLines.ToString(CultureInfo.InvariantCulture)));
        if (shiftOpen)
            parts.Add(tx.SignOutShift);
        // Zero or a negative count adds no part.
        if (queued > 0)
            parts.Add(PosDiscardAskTexts.Fill(tx.SignOutQueued, "n", queued.ToString(CultureInfo.InvariantCulture)));
        // When nothing applies, the list is empty and the message is an empty string. Otherwise
        // parts are joined with a blank line. For example, 3 unsent lines, an open shift and 0
        // queued give the lines text with "(3 items)", a blank line, then the shift text.
        return string.Join("\n\n", parts);
    }

    /// <summary>The cancel button's words: stay on the ticket while there is a
    /// ticket to stay on, otherwise the plain cancel label.</summary>
    public static string CancelLabel(PosDiscardAskTexts tx, int unsentLines)
        => unsentLines > 0 ? tx.Stay : PosAppStrings.PosCancel;
}
