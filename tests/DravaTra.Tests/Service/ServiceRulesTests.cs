/*
 * Tests pure rule functions of the POS services: order lifecycle commands, kitchen course firing
 * and pause windows, keypad bindings and capture, order-ready calling, recent callers, parcels,
 * appointments, coupons, gift card balance and category ordering. No server or file is involved;
 * each assertion feeds fixed inputs and a fixed Now into static helpers or small stateful objects.
 */
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Money.PayLink;
using DravaTra.OrderKitchen;
using DravaTra.OrderLifecycle;
using DravaTra.Service.Appointments;
using DravaTra.Service.Arrange;
using DravaTra.Service.FeatureCommands;
using DravaTra.Service.Keypad;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Service.OrderReady;
using DravaTra.Service.Parcels;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Service;

public sealed class ServiceRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Cancel_needs_a_reason_and_online_and_only_closed_orders_reopen()
    {
        // Whitespace-only reasons become null, inner runs of whitespace collapse to one space, and
        // a 500-character reason is cut to ReasonMax.
        Assert.Null(PosOrderLifecycle.NormalizeReason("   "));
        Assert.Equal("guest left", PosOrderLifecycle.NormalizeReason("  guest \n left "));
        Assert.Equal(PosOrderLifecycle.ReasonMax, PosOrderLifecycle.NormalizeReason(new string('x', 500))!.Length);
        Assert.True(PosOrderLifecycle.IsClosed("Canceled") && !PosOrderLifecycle.IsClosed("open"));
        Assert.True(PosOrderLifecycle.CancelNeedsPin(false));
        var ui = new TakingUi { TargetOrder = new OrderSummary { OrderId = "o1", Status = "paid" } };
        // The context describes a paid order while offline.
        var c = PosLifecycleCommands.WithFacts(new PosCommandContext { HasOrder = true, Online = false }, ui, 0, false);
        // Being offline wins over the closed check. Once online, cancel is refused as Closed,
        // while reopen is allowed on the closed order.
        Assert.Equal(PosLifecycleCommands.Why.NeedsNetwork, PosLifecycleCommands.WhyOff("cancelOrder", c));
        Assert.Equal(PosLifecycleCommands.Why.Closed, PosLifecycleCommands.WhyOff("cancelOrder", c with { Online = true }));
        Assert.Null(PosLifecycleCommands.WhyOff("reopen", c with { Online = true }));
        // Without a manager role, completeNoPayment is refused as NotManager.
        Assert.Equal(PosLifecycleCommands.Why.NotManager, PosLifecycleCommands.WhyOff("completeNoPayment", c));
        // Surrounding spaces in the role are ignored.
        Assert.True(PosLifecycleCommands.IsManagerRole(" Owner "));
    }

    [Fact]
    public void Kitchen_repeat_fire_course_and_pause_windows()
    {
        // Lines a and c are held in course 2, b is held in course 3, and d is not held.
        var held = new[] { new TicketLine { LineId = "a", Held = true, Course = 2 }, new TicketLine { LineId = "b", Held = true, Course = 3 },
            new TicketLine { LineId = "c", Held = true, Course = 2, CourseName = "Mains" }, new TicketLine { LineId = "d", Course = 1 } };
        var ui = new TakingUi { TargetOrder = new OrderSummary { OrderId = "o1" }, SentLines = held };
        // Next picks the lowest held course, 2, takes its name from c and lists both of its lines;
        // the unheld d is ignored.
        var next = PosFireCourse.Next(PosFireCourse.OrderLines(ui))!;
        Assert.Equal((2, "Mains"), (next.Course, next.Name));
        Assert.Equal(["a", "c"], next.LineIds);
        // Reprint is allowed while sent lines exist; with none it is refused as NothingSent.
        Assert.Null(PosKitchenReprint.WhyOff(ui));
        Assert.Equal(PosKitchenReprint.Why.NothingSent, PosKitchenReprint.WhyOff(ui with { SentLines = [] }));
        // A location counts as connected when a station names it.
        Assert.True(PosKitchenSetup.Parse("""{"stations":[{"id":"s1","locationId":"loc1"}]}""").Connected("loc1"));
        Assert.False(PosKitchenSetup.None.Connected("loc1"));

        // 22:30 at +03 is 19:30 UTC. The end of that local day, 00:00 +03, is 21:00 UTC.
        var local = new DateTimeOffset(2025, 3, 1, 22, 30, 0, TimeSpan.FromHours(3));
        // An empty reason leaves no "reason" key in the body.
        var eod = KitchenPauseLogic.Body("loc1", KitchenPauseLogic.Preset.EndOfDay, local, 15, "");
        Assert.Equal("2025-03-01T21:00:00.0000000+00:00", eod["until"]!.ToString());
        Assert.Null(eod["reason"]);
        // Not paused but with 20 extra prep minutes, so the look is Slow. Eleven minutes later the
        // window has ended and it is no longer active.
        var busy = new PauseState(false, 20, local.AddMinutes(10), null);
        Assert.Equal(KitchenPauseLogic.Look.Slow, KitchenPauseLogic.LookOf(busy, local));
        Assert.False(KitchenPauseLogic.Active(busy, local.AddMinutes(11)));
    }

    [Fact]
    public void Keypad_bindings_take_triggers_over_and_macros_need_device_speed()
    {
        var f5 = KeypadTrigger.Key(new KeypadStroke(PosKeypadCodes.FromKeyName("F5")!, false, false, false, false));
        var a = new KeypadBinding("a", f5, "payment.open", null);
        var b = new KeypadBinding("b", KeypadTrigger.Text("*42#"), "dish.add", "it1");
        IReadOnlyList<KeypadBinding> list = [a, b];
        // Taken returns the binding that holds the trigger, unless that binding is the one being
        // edited (id "a").
        Assert.Same(a, PosKeypad.Taken(list, f5, "c"));
        Assert.Null(PosKeypad.Taken(list, f5, "a"));
        // Put removes "a", which held F5, and appends "c" with the same trigger.
        var moved = PosKeypad.Put(list, new KeypadBinding("c", f5, "drawer.open", null));
        Assert.Equal(["b", "c"], moved.Select(x => x.Id));
        // Writing to the file format and parsing back gives an equal list.
        Assert.Equal(moved, PosKeypad.Parse(PosKeypad.ToFile(moved, Now)));
        // A dish.add binding without an argument does not run; b carries "it1".
        Assert.False(PosKeypad.Runs(new KeypadBinding("d", f5, "dish.add", null)));
        var m = new PosKeypadMatcher(moved);
        Assert.Equal("c", m.Key(f5.Stroke!)?.Id);
        // The same typed text matches with 12 but not with 180, against 50. The trailing carriage
        // return does not block the match.
        Assert.Equal("b", m.Macro("*42#\r", 12, 50)?.Id);
        Assert.Null(m.Macro("*42#", 180, 50));
        // Key names map to codes. In the label, the first and third stroke flags render as Ctrl
        // and Shift.
        Assert.Equal(("KeyA", "Digit1", "Numpad7", "Ctrl+Shift+F5"), (PosKeypadCodes.FromKeyName("A"), PosKeypadCodes.FromKeyName("D1"),
            PosKeypadCodes.FromKeyName("NumPad7"), PosKeypad.Label(KeypadTrigger.Key(new KeypadStroke("F5", true, false, true, false)))));

        var cap = new PosKeypadCapture();
        // A plain letter key gives no trigger by itself; its characters are collected through
        // OnChar instead.
        Assert.Null(cap.OnKey(new KeypadStroke("KeyA", false, false, false, false), 0).Trigger);
        cap.OnChar("a", 0);
        cap.OnChar("b", 10);
        // Enter ends the collected text "ab" as a text trigger.
        Assert.Equal(KeypadTrigger.Text("ab"), cap.OnKey(new KeypadStroke("Enter", false, false, false, false), 20).Trigger);
        // A function key yields a key trigger directly.
        Assert.Equal(f5, cap.OnKey(f5.Stroke!, 30).Trigger);
    }

    [Fact]
    public void Order_ready_calls_the_oldest_orders_first_and_numbers_are_normalized()
    {
        OrderSummary O(string id, int n, string status, string at, string type = "takeaway") =>
            new() { OrderId = id, OrderNumber = n, LocationId = "loc1", Status = status, CreatedAt = at, OrderType = type };
        var orders = new[]
        {
            O("a", 12, "preparing", "2025-03-01T11:50:00Z"), O("b", 7, "ready", "2025-03-01T11:40:00Z"),
            O("c", 9, "completed", "2025-03-01T11:30:00Z"), O("d", 3, "ready", "2025-03-01T11:45:00Z", "delivery"),
            O("e", 1, "ready", "2025-02-28T10:00:00Z"),
        };
        // Order c is completed, d is a delivery and e is from the previous day, so only a and b
        // remain. They are listed oldest first: b (11:40, number 7) and then a (11:50, number 12).
        var calls = PosOrderReady.Callable(orders, "loc1", Now, false).ToList();
        Assert.Equal(["7", "12"], calls.Select(c => c.Number));
        Assert.Equal(PosCallState.Ready, calls[0].State);
        // With the flag set, one more order qualifies, making three.
        Assert.Equal(3, PosOrderReady.Callable(orders, "loc1", Now, true).Count());
        // Spaces, '#' and leading zeros are stripped and letters upper-cased. "0#" leaves nothing
        // and gives null.
        Assert.Equal(("42", null, "A12"), (PosOrderReady.NormalizeNumber(" #0042 "), PosOrderReady.NormalizeNumber("0#"), PosOrderReady.NormalizeNumber("a12")));
        // An empty first argument gives no frame, and the number is normalized inside the frame
        // ("005" becomes "5").
        Assert.Null(PosOrderReady.CallFrame("", "5"));
        Assert.Contains("\"number\":\"5\"", PosOrderReady.CallFrame("dom", "005"));
        // No signal when the order is ready and every item is ready. Otherwise the signal lists
        // the items not marked ready.
        Assert.Null(PosOrderReady.ReadySignal("ready", [new OrderItem { LineId = "l1", WorkflowStatus = "ready" }]));
        Assert.Equal("l2", PosOrderReady.ReadySignal("preparing", [new OrderItem { LineId = "l2" }])!["items"]![0]!["lineId"]!.ToString());
        Assert.Equal(new PosQueueBoard(true, false), PosOrderReady.BoardOf("""{"queueBoard":{"enabled":true}}"""));
    }

    [Fact]
    public void Callers_parcels_appointments_and_gift_card_balance()
    {
        // c1 ended and has an order, c2 is five minutes old and still open, c3 has an empty
        // number, and c4 is three hours old with a name.
        var calls = new[]
        {
            new CallerCall("c1", "+7900", Now.AddMinutes(-30), Now.AddMinutes(-28), "1", null, "o1"),
            new CallerCall("c2", "+7900", Now.AddMinutes(-5), null, "1", null, null),
            new CallerCall("c3", "", Now.AddMinutes(-1), null, "2", null, null),
            new CallerCall("c4", "+7911", Now.AddHours(-3), null, "2", "Bob", null),
        };
        // Only c2 (active, with no end time) and c4 remain as candidates.
        var rows = PosCaller.Candidates(calls, Now, 6, null);
        Assert.Equal([("c2", true), ("c4", false)], rows.Select(r => (r.CallId, r.Active)));
        Assert.Equal(5, PosCaller.MinutesAgo(calls[1].StartedAt, Now));
        Assert.Equal([CallerTicketMode.Attach, CallerTicketMode.Delivery], PosCaller.Modes(false, true));

        Assert.True(PosParcelHandover.IsPickupPoint("pickup-point") && !PosParcelHandover.IsPickupPoint("cafe"));
        // The trailing slash of the base is dropped, and only the language part of the locale is
        // used as a path segment.
        Assert.Equal("https://admin.example/ru/parcels/handover", PosParcelHandover.HandoverUrl("https://admin.example/", "ru-RU"));

        var utc = TimeZoneInfo.Utc;
        var visits = new[]
        {
            new Reservation { Id = "v1", Name = "Ann", Start = "2025-03-01T15:00:00Z", ServiceId = "cut", ResourceId = "u1" },
            new Reservation { Id = "v2", Name = "Bob", Start = "2025-03-01T09:00:00Z", Status = "completed" },
            new Reservation { Id = "v3", Name = "Cid", Start = "2025-03-01T10:00:00Z", Status = "cancelled" },
            new Reservation { Id = "v4", Name = "Dan", Start = "2025-03-02T10:00:00Z" },
        };
        // The next-day v4 and cancelled v3 drop out. Rows sort by start, with the completed v2
        // first marked Done. Service names come from the resolver.
        var today = PosAppointmentCheckout.TodaysRows(visits, Now, utc, id => id == "cut" ? "Haircut" : null, _ => "Eve");
        Assert.Equal([("v2", true), ("v1", false)], today.Select(r => (r.Id, r.Done)));
        // Filtering matches the resolved service name "Haircut".
        Assert.Equal(["v1"], PosAppointmentCheckout.Filter(today, "hair").Select(r => r.Id));
        Assert.Equal("15:00", PosAppointmentCheckout.Time(today[1].Start, utc));
        // Coupons are trimmed and upper-cased; a code with a disallowed character gives null.
        Assert.Equal(("SAVE-10", null), (PosCoupon.Normalize(" save-10 "), PosCoupon.Normalize("a!")));

        var tl = PosGiftCardLoadTexts.ForLocale("en");
        // The entered "0001234" matches card "1234", and its balance 5000 is returned.
        Assert.Equal(new PosFeatureCommands.BalanceOutcome.Ok("1234", 5000),
            PosFeatureCommands.Balance(new GiftCardLoadMode.Load("1234", 5000), "0001234", tl));
        // A blocked card maps to No with the locale's expired text.
        Assert.Equal(new PosFeatureCommands.BalanceOutcome.No(tl.BlockedExpired),
            PosFeatureCommands.Balance(new GiftCardLoadMode.Blocked("expired"), "x", tl));
    }

    [Fact]
    public void Category_layers_apply_in_turn_and_moves_stay_among_siblings()
    {
        // Roots a, b and c, with c1 under c.
        var tree = new CategoryTreeIndex(new Dictionary<string, string> { ["a"] = "", ["b"] = "", ["c"] = "", ["c1"] = "c" },
            new Dictionary<string, IReadOnlyList<string>> { [""] = ["a", "b", "c"], ["c"] = ["c1"] });
        var point = PosCategoryOrder.SetParent(PosCategoryOrder.None, "", ["c", "a"]);
        var place = PosCategoryOrder.Read(System.Text.Json.Nodes.JsonNode.Parse("""{"":["b"]}"""));
        // These three arguments yield two layers.
        var layers = PosCategoryOrder.Layers(point, place, point, publishes: true);
        Assert.Equal(2, layers.Count);
        var arranged = PosCategoryOrder.ApplyToIndex(tree, layers);
        // Applying the layers in turn gives the root order b, c, a, with c1 kept under c in
        // preorder.
        Assert.Equal(["b", "c", "c1", "a"], PosCategoryOrder.Preorder(arranged));
        // Applying only the None layer returns the same tree instance.
        Assert.Same(tree, PosCategoryOrder.ApplyToIndex(tree, [PosCategoryOrder.None]));
        // MoveUp swaps b with its left neighbour. Reset puts a at the end. Set moves c to index 1.
        // An unknown id gives null.
        Assert.Equal(["b", "a", "c"], PosCategoryOrder.Move(["a", "b", "c"], "b", CategoryMoveKind.MoveUp, 0));
        Assert.Equal(["b", "c", "a"], PosCategoryOrder.Move(["a", "b", "c"], "a", CategoryMoveKind.Reset, 0));
        Assert.Equal(["a", "c", "b"], PosCategoryOrder.Move(["a", "b", "c"], "c", CategoryMoveKind.Set, 1));
        Assert.Null(PosCategoryOrder.Move(["a"], "z", CategoryMoveKind.Top, 0));
    }
}
