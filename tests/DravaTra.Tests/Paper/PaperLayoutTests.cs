/*
 * Covers paper built from order JSON. A print snapshot is made from an order and a context, the
 * courier slip is laid out from it, pickup and curbside details are read, and `PaperInput` reacts
 * to its build flags. `Read` turns each document line into one comparable string: columns as "left
 * | right", rules as "---", feeds as empty and codes prefixed "[qr]".
 */
using System.Text.Json.Nodes;
using DravaTra.Money.Paper;
using DravaTra.Paper;
using Garvora.Core.Orders;
using Garvora.Orders.Bill;

namespace DravaTra.Tests.Paper;

public sealed class PaperLayoutTests
{
    /// <summary>
    /// A fixed creation time, location, UTC timezone and EUR, with an optional menu of item names
    /// and units.
    /// </summary>
    static OrderPrintContext Ctx(IReadOnlyDictionary<string, (string Name, string? Unit)>? menu = null) =>
        new("2025-03-07T17:50:00.000Z", "loc-1", "Drava Centre", "UTC", "EUR", "canon", menu);

    static string[] Read(PrintDocument doc) => doc.Lines.Select(l => l.Type switch
    {
        "cols" => $"{l.Left} | {l.Right}",
        "rule" => "---",
        "feed" => "",
        "qr" => "[qr] " + l.Code,
        _ => l.Text ?? "",
    }).ToArray();

    [Fact]
    public void Delivery_order_prints_as_courier_slip_line_by_line()
    {
        var order = JsonNode.Parse("""
            {"orderId":"ord_9f3a21bc","orderNumber":"#57","status":"accepted","orderType":"delivery",
             "createdVia":"client","channel":"web","currency":"EUR","paymentStatus":"unpaid","paymentMethod":"cash",
             "promisedDeliveryAt":"2025-03-07T18:30:00Z",
             "customer":{"name":"Ana","phone":"+381 60 123"},
             "delivery":{"address":"Knez Mihailova 5","entrance":"2","floor":"3","lat":44.8176,"lng":20.4569,"fee":3,"changeFrom":50},
             "items":[
               {"lineId":"a","itemName":"Margherita","quantity":2,"totalPrice":18,"addons":["Olives","Olives"]},
               {"lineId":"b","itemName":"Cheese","quantity":0.5,"unit":"кг","totalPrice":6},
               {"lineId":"c","itemName":"Cola","quantity":1,"totalPrice":2,"workflowStatus":"cancelled"}]}
            """)!;
        var snap = OrderPrintSnapshots.Build(order, Ctx());
        var labels = OnlinePaperTexts.For(OnlinePaperTexts.Delivery, "en");
        var data = CourierSlipPaper.FromSnapshot(snap, labels, OnlineOrderPaper.FormatMinor("EUR", 2))!;
        // The slip is built with no document settings applied, and money is formatted from minor
        // units with two decimals.
        var doc = CourierSlipPaper.Build(data, PrintDocApplied.None(CourierSlipPaper.Kind));

        Assert.Empty(snap.Warnings);
        // Margherita 18 and Cheese 6 make 24, and the cancelled Cola is left out. Adding the 3.00
        // delivery gives 27.00 to pay, and change from 50.00 is 23.00. Repeated add-ons merge into
        // "2× Olives", and "кг" prints as "kg".
        Assert.Equal(new[]
        {
            "#57", "Drava Centre", "DELIVERY", "Website", "By 18:30", "---",
            "Address: Knez Mihailova 5", "Entrance 2 · Floor 3", "Phone: +381 60 123", "Customer: Ana",
            "Items (3)", "2 × Margherita", "  + 2× Olives", "0.5 kg × Cheese", "---",
            "Delivery | 3.00 EUR", "TO PAY | 27.00 EUR", "Payment | Cash",
            "Change from | 50.00 EUR", "Change | 23.00 EUR", "",
            "[qr] https://www.google.com/maps/dir/?api=1&destination=44.8176,20.4569", "Scan for the route",
        }, Read(doc));
        // The amount to pay prints at size 2.
        Assert.Equal(2, doc.Lines.Single(l => l.Left == "TO PAY").Size);
    }

    [Fact]
    public void Menu_lookup_gives_name_and_unit_when_the_line_has_none()
    {
        var order = JsonNode.Parse("""{"orderId":"o","items":[{"itemId":"i1","quantity":1.5}]}""")!;
        // A line with only an item id takes its name and unit from the menu, and "кг" comes back
        // as "kg".
        var line = OrderPrintSnapshots.Build(order, Ctx(new Dictionary<string, (string, string?)> { ["i1"] = ("Cheese", "кг") })).Lines.Single();
        Assert.Equal(("Cheese", "kg"), (line.Name, line.Unit));
    }

    [Fact]
    public void Change_from_below_due_warns_and_works_out_no_change()
    {
        var order = JsonNode.Parse("""
            {"orderId":"o","orderNumber":"1","status":"new","orderType":"pickup","currency":"EUR","paymentMethod":"cash",
             "delivery":{"changeFrom":10},"items":[{"itemName":"Soup","quantity":1,"totalPrice":12}]}
            """)!;
        var pay = OrderPrintSnapshots.Build(order, Ctx()).Money.Payment;
        // Due is 12.00, or 1200 minor units, against change from 10.00 (1000). Since that is below
        // the amount due, there is no change and the payment is left to the cashier.
        Assert.Equal(("unpaid", 1200L, 1000L, (long?)null, "cashier"), (pay.State, pay.DueMinor!.Value, pay.ChangeFromMinor!.Value, pay.ChangeMinor, pay.CollectedBy));
        Assert.Contains("change-from-below-due", OrderPrintSnapshots.Build(order, Ctx()).Warnings);
    }

    [Fact]
    public void Handoff_reads_pickup_curbside_first_and_only_whole_cutlery_counts()
    {
        // Cutlery "2" counts as 2. The pickup curbside wins over the second curbside object, its
        // spot is trimmed to "4", and the time is kept.
        var h = OrderHandoff.FromFields(JsonValue.Create("2"), JsonNode.Parse("""{"car":"Golf","color":"red","spot":" 4 "}"""),
            JsonNode.Parse("""{"car":"Other"}"""), JsonValue.Create("2025-03-07T18:00:00Z"));
        Assert.Equal(2, h.Cutlery);
        Assert.Equal(new OrderCurbside("Golf", "red", null, "4", "2025-03-07T18:00:00Z"), h.Curbside);
        Assert.Equal("red Golf · Spot 4", OrderHandoff.Summary(h.Curbside!, "Spot"));
        // A cutlery count of 1.5 is not whole, so it is dropped.
        Assert.Null(OrderHandoff.FromFields(JsonValue.Create(1.5), null, null, null).Cutlery);
    }

    [Fact]
    public void Empty_body_and_footer_code_follow_the_build_flags()
    {
        var input = new PaperInput { Title = "Open bills" };
        var ap = PrintDocApplied.None("money.open-bills") with { FooterCodeText = "https://t/{loc}" };
        // With no flags only the title prints. `nothingOpen` adds a rule and a dash, and
        // `codeVars` fills `{loc}` in the footer code.
        Assert.Equal(new[] { "Open bills" }, Read(input.Build(ap)));
        Assert.Equal(new[] { "Open bills", "---", "—", "[qr] https://t/L1" },
            Read(input.Build(ap, nothingOpen: true, codeVars: new Dictionary<string, string?> { ["loc"] = "L1" })));
        // Coordinates 0,0 give no route link.
        Assert.Null(DeliverySlipPaper.RouteUrl(0, 0, yandex: false));
        Assert.Equal("https://yandex.ru/maps/?rtext=~55.75,37.62&rtt=auto", DeliverySlipPaper.RouteUrl(55.75, 37.62, yandex: true));
    }
}
