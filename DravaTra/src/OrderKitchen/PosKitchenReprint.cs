using DravaTra.Controller;

namespace DravaTra.OrderKitchen;

/// <summary>When "repeat to kitchen" may run for the ticket's order, and whether it needs a manager's PIN.</summary>
public static class PosKitchenReprint
{
    /// <summary>Why the repeat cannot run.</summary>
    public enum Why
    {
        /// <summary>The ticket adds to no order.</summary>
        NoOrder,
        /// <summary>The order is parked: it has not gone to the kitchen as an order.</summary>
        NoKitchen,
        /// <summary>No line of the order has gone to the kitchen yet.</summary>
        NothingSent,
    }

    /// <summary>Why the repeat cannot run now; null when it can.</summary>
    public static Why? WhyOff(TakingUi ui) =>
        ui.TargetOrder is null ? Why.NoOrder
        : ui.DraftMode ? Why.NoKitchen
        : ui.SentLines.Count == 0 ? Why.NothingSent
        : null;

    /// <summary>A repeat asks for a manager's PIN only when the role's permissions say reprints need approval.</summary>
    public static bool NeedsPin(bool? reprintNeedsApproval) => reprintNeedsApproval == true;
}
