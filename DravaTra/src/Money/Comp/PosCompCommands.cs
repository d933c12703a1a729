using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Taking;

namespace DravaTra.Money.Comp;

/// <summary>
/// The comp commands of the order screen: <c>compItem</c> comps or uncomps the selected line,
/// <c>staffMealOrder</c> closes the order as a staff meal. The facts say what the screen holds; the
/// reason a command is off follows from them.
/// </summary>
public static class PosCompCommands
{
    public const string CompItem = "compItem";
    public const string StaffMealOrder = "staffMealOrder";

    /// <summary>Why a comp command cannot run now.</summary>
    public enum Why { NoLine, NeedsNetwork, Paid, Delivery, Unsent }

    private static readonly string[] OutForDelivery = ["delivering", "out_for_delivery", "on_the_way", "in_delivery"];

    /// <summary>The comp facts of the ticket and the selected line.</summary>
    public static PosCommandContext WithFacts(PosCommandContext context, TakingUi ui, TicketLine? selected)
    {
        var order = ui.TargetOrder;
        var sent = selected is not null && ui.Lines.All(l => l.LineId != selected.LineId || l.KitchenLocked);
        var staffLines = order is null ? ui.Lines : ui.SavedLines;
        return context
            .With("comp.line", selected is not null && PosLineComp.Eligible(selected))
            .With("comp.lineSent", sent)
            .With("comp.unsent", ui.UnsentCount > 0)
            .With("comp.order", order is not null)
            .With("comp.mealLines", staffLines.Count > 0)
            .With("comp.paid", order is not null && (order.PaymentStatus == "paid" || order.Status is "paid" or "completed" or "closed"))
            .With("comp.delivery", order is not null && OutForDelivery.Contains(order.Status ?? ""));
    }

    /// <summary>
    /// Why the command is off, or null when it may run. A comp needs an eligible line; a sent line changes
    /// only online and after the unsent lines went. A staff meal needs the network and lines; on an order
    /// that exists, its unsent lines must go first.
    /// </summary>
    public static Why? WhyOff(string id, PosCommandContext c)
    {
        if (id is not (CompItem or StaffMealOrder)) return null;
        if (c.Flag("comp.paid")) return Why.Paid;
        if (c.Flag("comp.delivery")) return Why.Delivery;
        if (id == CompItem)
        {
            if (!c.Flag("comp.line")) return Why.NoLine;
            if (c.Flag("comp.lineSent") && c.Flag("comp.unsent")) return Why.Unsent;
            return c.Flag("comp.lineSent") && !c.Online ? Why.NeedsNetwork : null;
        }
        if (!c.Online) return Why.NeedsNetwork;
        if (c.Flag("comp.order") && c.Flag("comp.unsent")) return Why.Unsent;
        return c.Flag("comp.mealLines") ? null : Why.NoLine;
    }
}
