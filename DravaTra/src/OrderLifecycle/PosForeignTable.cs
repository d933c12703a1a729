using DravaTra.Controller;

namespace DravaTra.OrderLifecycle;

/// <summary>Another waiter's table on a shared terminal: who approaches it, and the wording that names the waiter.</summary>
public static class PosForeignTable
{
    /// <summary>The waiter approaching the table (the operator's id); null for a manager, to whom no table is foreign.</summary>
    public static string? ApproachWaiter(string? sub, string? role) =>
        PosLifecycleCommands.IsManagerRole(role) || string.IsNullOrWhiteSpace(sub) ? null : sub;

    /// <summary>Puts the waiter's name in for <c>{waiter}</c>; "—" when the order names none.</summary>
    public static string Fill(string template, string? waiter) =>
        template.Replace("{waiter}", string.IsNullOrWhiteSpace(waiter) ? "—" : waiter.Trim(), StringComparison.Ordinal);
}
