/*
 * Tests of ticket rules on an offline controller with no cloud. They cover arming a size for the
 * next items, splitting a line for a serial number, the age check on a restricted item, the void
 * gate on a sent line, and scans that resolve a table or an item code. Controller seeds two items
 * and one table "t7" at "loc1". Add wraps AddLine with no variants and the same other arguments,
 * so tests only vary item and quantity.
 */
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Controller;

public sealed class TicketRulesTests
{
    /// <summary>
    /// Base price 20 with XL at 5 more; PosCode "777" is what a scan finds it by.
    /// </summary>
    private static readonly CdnMenuItem Shirt = new()
    {
        Id = "shirt", Name = "Shirt", Price = 20, PosCode = "777",
        VariantGroups = [new CdnVariantGroup { Id = "size", Name = "Size", Variants = [
            new CdnVariant { Id = "m", Name = "M", IsDefault = true }, new CdnVariant { Id = "xl", Name = "XL", Price = 5 }] }],
    };

    /// <summary>
    /// Its alcohol item type is what makes the age check below prompt for it and not for the shirt.
    /// </summary>
    private static readonly CdnMenuItem Wine = new() { Id = "wine", Name = "Wine", Price = 9, ItemType = "alcohol" };

    private static PosOrderController Controller()
    {
        var ctl = new PosOrderController(new PosControllerServices { StationId = "st1", IsOnline = () => false }, new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with
        {
            Categories = [new CdnCategory { Id = "all", Name = "All", Items = [Shirt, Wine] }],
            AvailableTables = [new TableCode("t7", "Table 7", "loc1", false, "", 0)],
        };
        return ctl;
    }

    private static string? Add(PosOrderController ctl, CdnMenuItem item, double qty = 1) =>
        ctl.AddLine(item, new Dictionary<string, string>(), [], qty, false, null, true, null);

    [Fact]
    public void An_armed_size_is_picked_for_the_next_items_and_the_main_button_toggles_it()
    {
        var ctl = Controller();
        ctl.ArmSticky([new PosStickyChoice("XL")]);
        Add(ctl, Shirt);
        // The armed XL makes the first shirt 20 + 5 = 25.
        Assert.Equal(25, ctl.Taking.Value.Lines[0].ItemPrice);
        // The main button disarms, so the next shirt takes its default size at 20.
        Assert.Equal(PosChoicePresetAction.DISARM_QTY, ctl.StickyPrimaryTap());
        Add(ctl, Shirt);
        Assert.Equal(20, ctl.Taking.Value.Lines[1].ItemPrice);
        // Tapping again re-arms, and the last armed size XL is the single sticky entry.
        Assert.Equal(PosChoicePresetAction.ARM_QTY, ctl.StickyPrimaryTap());   // the last sizes come back
        Assert.Equal("XL", Assert.Single(ctl.Sticky.Value).Key);
    }

    [Fact]
    public void A_serial_on_a_line_of_several_pieces_splits_off_one_piece_and_a_number_is_not_taken_twice()
    {
        var ctl = Controller();
        var id = Add(ctl, Shirt, 3)!;
        // Blocks on the task with Result because the test is synchronous.
        var r = ctl.ApplyLineSerialAsync(id, "SN-1", CancellationToken.None).Result;
        Assert.True(r.Ok);
        var lines = ctl.Taking.Value.Lines;
        // The 3-piece line keeps 1 piece with the serial, and the other 2 pieces go to a new line
        // whose id is RestLineId.
        Assert.Equal([(1d, "SN-1"), (2d, (string?)null)], lines.Select(l => (l.Quantity, l.SerialNumber)));
        Assert.Equal(r.RestLineId, lines[1].LineId);
        // Asked from the rest line, a lower-case "sn-1" still matches "SN-1" and reports the line
        // that holds it.
        Assert.Equal(id, ctl.SerialTakenInTicket(lines[1].LineId, "sn-1"));
    }

    [Fact]
    public async Task A_restricted_line_asks_the_age_stops_the_send_until_answered_and_a_refusal_takes_it_off()
    {
        var ctl = Controller();
        // Returning enabled settings turns the age check on for this ticket.
        ctl.EgaisSettingsOf = _ => new EgaisSettings(true);
        ctl.AgeCheck.AttachHost();
        Add(ctl, Shirt);
        Assert.Null(ctl.AgeCheck.Prompt.Value);
        Add(ctl, Wine);
        Assert.Equal(18, ctl.AgeCheck.Prompt.Value!.MinAge);
        // Deferring the prompt lets the ticket go on, but the send then returns no order id and
        // shows the prompt again.
        ctl.AgeCheckLater();
        Assert.Null((await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);
        Assert.NotNull(ctl.AgeCheck.Prompt.Value);                                   // asked again at the send
        string? notice = null;
        ctl.AgeCheck.Noticed += n => notice = n;
        // Refusing the sale takes the wine off, keeps the shirt, and raises Noticed with a
        // message.
        ctl.RefuseAgeSale();
        Assert.Equal(["shirt"], ctl.Taking.Value.Lines.Select(l => l.ItemId));
        Assert.NotNull(notice);
    }

    [Fact]
    public void Taking_from_a_sent_line_goes_through_the_void_gate_and_a_refused_gate_keeps_the_line()
    {
        var ctl = Controller();
        var sent = new TicketLine { LineId = "s1", ItemId = "shirt", Name = "Shirt", Quantity = 2, ItemPrice = 20, KitchenLocked = true };
        // A sent, kitchen-locked line of 2 is put straight into the state as part of an open
        // order.
        ctl.Taking.Value = ctl.Taking.Value with { TargetOrder = new OrderSummary { OrderId = "o1", LocationId = "loc1", Status = "open" }, SentLines = [sent] };
        VoidAsk? asked = null;
        // The gate records what it was asked and answers null, which refuses the void.
        ctl.VoidGate = ask => { asked = ask; return Task.FromResult<VoidVerdict?>(null); };
        ctl.VoidPermissions = () => new RolePermissions { CanVoid = false };
        ctl.RemoveLine("s1");
        // Without void permission the ask needs approval and names the line; after the refusal the
        // sent line is still at 2.
        Assert.True(asked!.Policy.NeedsApproval);                                     // the operator may not void alone
        Assert.Equal(["Shirt"], asked.Names);
        Assert.Equal(2, Assert.Single(ctl.Taking.Value.SentLines).Quantity);
    }

    [Fact]
    public async Task A_scan_seats_a_table_adds_an_item_by_its_code_and_names_an_unknown_code()
    {
        var ctl = Controller();
        var host = new TakingHost(ctl, () => false, () => [], _ => "", (_, _) => { });
        // "t7" matches a table, so the scan seats the ticket there.
        Assert.Equal(ScanTone.Success, (await host.HandleScanAsync("t7", CancellationToken.None)).Tone);
        Assert.Equal("t7", ctl.Taking.Value.Table?.Id);
        // "777" matches the shirt's PosCode and adds one shirt line.
        var added = await host.HandleScanAsync("777", CancellationToken.None);
        Assert.Equal(ScanTone.Success, added.Tone);
        Assert.Equal("shirt", Assert.Single(ctl.Taking.Value.Lines).ItemId);
        // An unknown code is an error that reports the scanned code.
        var unknown = await host.HandleScanAsync("999", CancellationToken.None);
        Assert.Equal((ScanTone.Error, "999"), (unknown.Tone, unknown.NotFoundCode));
    }
}
