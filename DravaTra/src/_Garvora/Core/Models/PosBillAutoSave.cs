using DravaTra.Catalog;

namespace Garvora.Core.Models;

/// <summary>
/// Which commands work on the saved bill and so save the ticket first: the bill print and the bill split read the order
/// as the cloud holds it, so lines not yet on it would be left out.
/// </summary>
public static class PosBillAutoSave
{
    private static readonly HashSet<string> BillCommands = new(StringComparer.Ordinal) { "precheck", "splitBill" };

    /// <summary>The command works on the saved bill and the ticket has new lines that could be saved to it.</summary>
    public static bool Needs(string commandId, PosCommandContext ctx) =>
        BillCommands.Contains(commandId) && ctx.CanSubmit;
}
