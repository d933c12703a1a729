/*
 * Covers how the register chooses a printer for bills and sends paper there. The bridge's device
 * list becomes picker sections, and a print document's resolved settings or fiscal target are
 * weighed against a pick and a remembered printer. Copies and an offline failure then go through
 * the bridge.
 */
using System.Text.Json.Nodes;
using DravaTra.Print;
using DravaTra.Stubs.Bridge;
using DravaTra.Taking;
using Garvora.Auth;
using Garvora.Orders.Bill;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Orders;

public sealed class PrinterRoutingTests
{
    /// <summary>
    /// Labels for the precheck texts, given by position.
    /// </summary>
    private static readonly PrecheckText Text = new("Bill", "Order", "Table", "Date", "Subtotal", "Discount", "Service", "Delivery",
        "Tip", "Total", "Not fiscal", "No printer", "Register prints no text", "No bridge", "Offline", "Packaging");

    [Fact]
    public void The_picker_shows_this_registers_printer_then_groups_then_the_rest_each_printer_once()
    {
        var devices = JsonNode.Parse("""
            {"bridgeId":"br-1","devices":[
              {"id":"p-bar","name":"Bar","role":"receipt_printer"},
              {"id":"p-hall","name":"Hall","role":"receipt_printer","online":false},
              {"id":"p-kit","name":"Kitchen","role":"kitchen_printer"},
              {"id":"kkt","name":"KKT","role":"fiscal_register"},
              {"id":"sc","name":"Scale","role":"scale"}]}
            """);
        // Only printer roles become choices, so the fiscal register and the scale drop out.
        // `"online": false` marks the printer offline.
        var printers = PrinterGroups.FromLocalDevices(devices);
        Assert.Equal(["p-bar", "p-hall", "p-kit"], printers.Select(p => p.DeviceId));
        Assert.True(printers[1].Offline);
        var groups = PrinterGroups.ParseAppearance("""{"printerGroups":[{"id":"g1","name":"Terrace","printers":[{"deviceId":"p-bar"},{"deviceId":"p-hall"}]},{"id":"g2","name":"Empty","printers":[]}]}""");
        // The saved preference goes through JSON and sanitising, keeping the receipt printer and
        // setting `AskOnPrecheck` from the true flag.
        var pref = PrinterGroups.SanitizePref(new DevicePrinterPref(new PrinterTarget("p-bar", "br-1", "Bar"), true).ToJson());

        // This register's printer comes first. Terrace then lists only p-hall, since p-bar is
        // already shown, the empty group is dropped, and the remaining kitchen printer falls into
        // the last section.
        var sections = PrinterGroups.Sections(pref, groups, printers.Select(p => p.Target).ToList(), "This register", "Other");

        Assert.Equal([PrinterChoiceKind.ThisTerminal, PrinterChoiceKind.Group, PrinterChoiceKind.All], sections.Select(s => s.Kind));
        Assert.Equal(["p-bar"], sections[0].Printers.Select(p => p.DeviceId));
        Assert.Equal(["p-hall"], sections[1].Printers.Select(p => p.DeviceId));
        Assert.Equal(["p-kit"], sections[2].Printers.Select(p => p.DeviceId));
        Assert.True(pref.AskOnPrecheck);
        // A device id of only whitespace counts as no printer, so the preference is empty.
        Assert.True(PrinterGroups.SanitizePref(JsonNode.Parse("""{"receipt":{"deviceId":"  "}}""")).IsEmpty);
    }

    [Fact]
    public void A_pick_stands_else_the_documents_register_or_printer_else_the_remembered_one()
    {
        var bar = new PrinterTarget("p-bar");
        var hall = new PrinterTarget("p-hall");
        var plain = PrintDocApplied.None("pos.precheck");
        // `own` is a resolved document naming the hall printer, and `fiscal` adds a fiscal
        // register on top of that.
        var own = plain with { Resolved = true, Printer = hall };
        var fiscal = own with { Fiscal = new FiscalPrintTarget("kkt-1", "br-1", "KKT") };

        // An unresolved document falls back to the remembered printer.
        Assert.Same(bar, PrintDocPaper.Target(plain, false, null, bar));
        Assert.Same(hall, PrintDocPaper.Target(own, false, null, bar));
        // A fiscal target outranks the document's printer and comes back as a `PrinterTarget`
        // flagged fiscal.
        Assert.Equal(new PrinterTarget("kkt-1", "br-1", "KKT") { Fiscal = true }, PrintDocPaper.Target(fiscal, false, null, bar));
        Assert.Null(PrintDocPaper.Target(fiscal, true, null, bar)); // picked "by role" for this print
        Assert.Equal("kkt-1", PrintDocPaper.FiscalOf(PrintDocPaper.Target(fiscal, false, null, bar)).DeviceId);
    }

    [Fact]
    public async Task A_paper_reaches_the_picked_printer_with_each_copy_under_its_own_op_id_and_an_offline_printer_fails_retryably()
    {
        using var bridge = new BridgeStandIn("loc-1");
        // The send function posts to the bridge and reports no outcome when the bridge does not
        // answer.
        var printer = new PrecheckPrinter(async (body, ct) =>
            await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(bridge.Port), body, ct) is BridgeHttpReply.Answered a
                ? LanPrintOutcome.FromHttp(a.Status, a.Body) : null, null, () => false);
        var doc = new PrintDocument([new PrintLine { Type = "text", Text = "Bill #12" }]);
        var route = new PrecheckRoute(new PrinterTarget("p-bar", "br-1"), "br-1");

        // With two copies, the first job keeps op id "pc_1" and the second gets "pc_1:c2", so each
        // copy is a distinct job.
        var outcome = await PrintDocPaper.PrintCopiesAsync(PrintDocApplied.None("pos.precheck") with { Copies = 2 }, "pc_1",
            id => printer.PrintAsync("loc-1", doc, id, Text, default, "precheck", route));

        Assert.IsType<PrecheckOutcome.Printed>(outcome);
        Assert.Equal(["pc_1", "pc_1:c2"], bridge.PrinterQueue.Select(j => j["opId"]!.GetValue<string>()));
        Assert.All(bridge.PrinterQueue, j => Assert.Equal("p-bar", j["deviceId"]!.GetValue<string>()));
        Assert.Equal("Bill #12", bridge.PrinterQueue.First()["document"]!["lines"]![0]!["text"]!.GetValue<string>());

        // One failed bridge print comes back as a retryable "printer_offline" failure.
        bridge.FailPrints = 1;
        var failed = Assert.IsType<PrecheckOutcome.Failed>(await printer.PrintAsync("loc-1", doc, "pc_2", Text, default));
        Assert.Equal(("printer_offline", true), (failed.Reason, failed.Retryable));
    }
}
