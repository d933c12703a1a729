namespace DravaTra.Controller;

/// <summary>What saving a ticket on a shared terminal does, and where the screen goes after.</summary>
public static class PosSharedSave
{
    /// <summary>Keep the order as a bill (else park it as a draft), and ask what the kitchen prints.</summary>
    public sealed record Plan(bool KeepOrder, bool Ask);

    /// <summary>
    /// Off: an ordinary save (the order is kept, nothing asked). On: tables always keep their bill; at the counter the
    /// setting decides; the kitchen question follows <c>printOnSave = ask</c>.
    /// </summary>
    public static Plan PlanOf(PosSharedTerminal cfg, bool tableMode) =>
        !cfg.On ? new Plan(true, false) : new Plan(tableMode || cfg.KeepOrder, cfg.PrintOnSave == "ask");

    /// <summary>
    /// Where the screen goes after a save: <c>stay</c> when nothing was saved or the terminal is not shared; else the
    /// setting, with <c>tables</c> only in table mode (a new ticket otherwise).
    /// </summary>
    public static string After(PosSharedTerminal cfg, bool tableMode, bool saved) =>
        !saved || !cfg.On ? "stay"
        : cfg.AfterSave == "tables" ? (tableMode ? "tables" : "new")
        : cfg.AfterSave;
}
