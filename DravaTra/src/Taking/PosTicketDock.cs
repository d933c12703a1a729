using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Hall;

namespace DravaTra.Taking;

/// <summary>The ticket's dock: which money keys the screen places there and how the bar reads once they are drawn apart.</summary>
public static class PosTicketDock
{
    /// <summary>The commands that are money keys.</summary>
    public static IReadOnlyList<string> MoneyIds { get; } = ["payCash", "payCard", "billQr", "payOnline"];

    /// <summary>
    /// The dock for the screen: the money keys of the ticket bar (not on a delivery ticket) followed by the ▾ key;
    /// they replace the pay button, and the send key too when the screen left it out.
    /// </summary>
    public static PosTicketDockPlan Plan(PosScreenView screen, PosCommandContext ctx, bool delivery)
    {
        if (!screen.HasLayout) return PosTicketDockPlan.Legacy;
        var money = delivery ? [] : screen.Ids("ticketBar").Where(MoneyIds.Contains).ToList();
        if (money.Count == 0) return PosTicketDockPlan.Legacy with { SendReplaced = !screen.Shows("sendKitchen") && !delivery };
        return new PosTicketDockPlan([.. money, "payButton"], true, true, !screen.Shows("sendKitchen"));
    }

    /// <summary>The ticket bar without the money keys (the money strip draws them).</summary>
    public static IReadOnlyList<PosCommandState> Row(IReadOnlyList<PosCommandState> bar, PosTicketDockPlan plan) =>
        plan.HasMoney ? [.. bar.Where(c => !plan.MoneyGroup.Contains(c.Id))] : bar;

    /// <summary>The method a money key pays with.</summary>
    public static string MethodOf(string id) => id switch
    {
        "payCard" => "card",
        "payOnline" => "online",
        _ => "cash",
    };

    /// <summary>A key's short label in a tight dock: the dock's word for card and QR, else the label's icon; the badge after a dot.</summary>
    public static string CompactLabel(string id, string label, int badge, PosTicketDockTexts texts)
    {
        var head = id switch
        {
            "payCard" => texts.PayCard,
            "billQr" => texts.BillQr,
            _ => PosTicketBlocks.IconOnly(label),
        };
        return badge > 0 ? $"{head} · {badge}" : head;
    }
}
