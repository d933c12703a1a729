using DravaTra.Catalog;
using DravaTra.Controller;

namespace DravaTra.OrderLifecycle;

/// <summary>The order-lifecycle commands (cancel, reopen, complete without payment, risk history): their facts and why one is off.</summary>
public static class PosLifecycleCommands
{
    /// <summary>Why a lifecycle command cannot run.</summary>
    public enum Why
    {
        NoOrder,
        NeedsNetwork,
        /// <summary>No closed order to reopen.</summary>
        ReopenNone,
        /// <summary>Only a manager may do this.</summary>
        NotManager,
        /// <summary>The order is already closed.</summary>
        Closed,
    }

    /// <summary>Owners, admins and managers count as managers.</summary>
    public static bool IsManagerRole(string? role) =>
        (role ?? "").Trim().ToLowerInvariant() is "owner" or "admin" or "manager";

    /// <summary>Adds <c>life.reopen</c> (closed orders to pick), <c>life.closed</c> (the ticket's order is closed) and <c>life.manager</c>.</summary>
    public static PosCommandContext WithFacts(PosCommandContext c, TakingUi ui, int reopenCandidates, bool manager) =>
        c.With("life.reopen", reopenCandidates)
            .With("life.closed", ui.TargetOrder is { } o && PosOrderLifecycle.IsClosed(o.Status))
            .With("life.manager", manager);

    /// <summary>Why the command is off now; null when it may run (or is not a lifecycle command).</summary>
    public static Why? WhyOff(string id, PosCommandContext c) => id switch
    {
        "cancelOrder" => !c.HasOrder ? Why.NoOrder : !c.Online ? Why.NeedsNetwork : c.Flag("life.closed") ? Why.Closed : null,
        "reopen" => !c.Online ? Why.NeedsNetwork : c.Number("life.reopen") <= 0 && !c.Flag("life.closed") ? Why.ReopenNone : null,
        "completeNoPayment" => !c.HasOrder ? Why.NoOrder : !c.Flag("life.manager") ? Why.NotManager
            : !c.LiveOrder ? Why.Closed : null,
        "riskHistory" => !c.HasOrder ? Why.NoOrder : !c.Flag("life.manager") ? Why.NotManager
            : !c.Online ? Why.NeedsNetwork : null,
        _ => null,
    };
}
