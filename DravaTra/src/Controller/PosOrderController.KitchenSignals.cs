using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>
    /// An order change the cloud took that the kitchen prints from, as the order signal the register's kitchen printing
    /// reads: a sent ticket (<c>create</c> with its items, or the round's new lines as <c>itemChanges</c>), sent lines
    /// voided (their new quantity, or <c>delete</c>), a fired course (its lines no longer held), the order cancelled
    /// (<c>status</c> <c>cancelled</c>), a kitchen reprint (<c>kitchenReprint</c>).
    /// </summary>
    public event Action<SignalCommand, SignalResult>? KitchenSignal;

    /// <summary>The ticket went out: a new order with its items and header, or the lines of the next round.</summary>
    private Task SignalKitchenSent(TakingUi t, OrderSummary order, IReadOnlyList<TicketLine> lines, bool created) =>
        SignalKitchen(order, created ? "create" : "update", created
            ? new JsonObject
            {
                ["orderNumber"] = order.OrderNumber, ["orderType"] = t.OrderType, ["tableName"] = t.Table?.Name, ["tabName"] = t.TabName,
                ["guests"] = t.Guests, ["kitchenRush"] = t.KitchenRush, ["items"] = new JsonArray([.. lines.Select(KitchenLineJson)]),
            }
            : new JsonObject { ["itemChanges"] = new JsonArray([.. lines.Select(KitchenLineJson)]) });

    /// <summary>A sent line was voided down to <paramref name="left"/> (none left: the line goes).</summary>
    private Task SignalKitchenVoid(OrderSummary order, TicketLine line, double left) =>
        SignalKitchen(order, "update", new JsonObject
        {
            ["itemChanges"] = new JsonArray(left > 0
                ? KitchenLineJson(line with { Quantity = left })
                : new JsonObject { ["lineId"] = line.LineId, ["delete"] = true }),
        });

    /// <summary>The order goes to the kitchen again with the reprint's number <paramref name="n"/>, which the cloud counts for
    /// the order, so that no restart or other register repeats it.</summary>
    private Task SignalKitchenReprint(OrderSummary order, JsonNode? n) =>
        SignalKitchen(order, "update", new JsonObject { ["kitchenReprint"] = new JsonObject { ["n"] = n?.DeepClone() } });

    /// <summary>The order was cancelled: the kitchen takes back all it has, as for a void.</summary>
    private Task SignalKitchenCancel(OrderSummary order) => SignalKitchen(order, "update", new JsonObject { ["status"] = "cancelled" });

    private async Task SignalKitchen(OrderSummary order, string action, JsonObject payload)
    {
        try
        {
            var folder = _services.Orders?.FolderOf(order.LocationId);
            // Kitchen printing reads the order from the local copy: the order as it now stands is read in first (a new
            // order's create carries the whole order), for no longer than kitchen printing waits on a read of its own.
            if (folder is not null && action != "create")
                try
                {
                    await _services.Orders!.KeepOrderAsync(folder, order.OrderId, _life.Token)
                        .WaitAsync(TimeSpan.FromSeconds(6), _life.Token).ConfigureAwait(false);
                }
                catch (Exception e) when (e is not OperationCanceledException) { Report(e, "kitchen order copy"); }
            KitchenSignal?.Invoke(new SignalCommand(new SignalTarget.Order(order.OrderId, action, folder),
                order.LocationId, payload), new SignalResult(true, "delivered", null, null, DateTimeOffset.UtcNow));
        }
        catch (Exception e) { Report(e, "kitchen signal"); }
    }

    /// <summary>A ticket line as the order file keeps it (name, quantity, options, combo picks, guest and course).</summary>
    private static JsonObject KitchenLineJson(TicketLine l) => new()
    {
        ["lineId"] = l.LineId,
        ["itemId"] = l.ItemId,
        ["itemName"] = l.Title,
        ["quantity"] = l.Quantity,
        ["note"] = l.Note,
        ["guestNo"] = l.GuestNo,
        ["course"] = l.Course,
        ["held"] = l.Held,
        ["addons"] = l.OptionNames is { Count: > 0 } o ? new JsonArray([.. o.Select(x => (JsonNode)JsonValue.Create(x)!)]) : null,
        ["comboSelections"] = l.ComboSelections is { Count: > 0 } c
            ? new JsonArray([.. c.Select(x => (JsonNode)new JsonObject { ["itemId"] = x, ["name"] = x })])
            : null,
    };
}
