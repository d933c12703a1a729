/*
 * Covers three scan pieces. BillScanCheck sorts a scanned code against the known orders and the
 * open bill. HidBurst tells a fast key burst from typing by the gap between keys. ScanHub gives
 * each scan to the newest claim and drops a repeat within its window.
 */
using Garvora.Core.Models;
using Garvora.Scan;
using Garvora.Scan.Hid;

namespace DravaTra.Tests.UI;

public sealed class ScanTests
{
    /// <summary>
    /// A GUID-shaped code, the shape BillScanCheck treats as a bill reference.
    /// </summary>
    private const string Id = "0f8fad5b-d9cb-469f-a165-70867728950e";

    private static OrderSummary Order(string id, int number, string? status = "open") =>
        new() { OrderId = id, OrderNumber = number, Status = status };

    [Fact]
    public void Bill_codes_are_classified_against_the_known_orders()
    {
        var bill = Order(Id, 42);
        var other = Order("665f1c2ab7e8a9c0d1e2f3a4", 7);
        // A plain digit barcode is not a bill code, so the check returns null.
        Assert.Null(BillScanCheck.Of("4601234567890", [bill], null, false));
        Assert.Equal(BillScanAction.NotFound, BillScanCheck.Of(Guid.NewGuid().ToString(), [bill], null, false)!.Action);
        // A leading space and upper case still match the known bill.
        Assert.Equal(BillScanAction.Open, BillScanCheck.Of(" " + Id.ToUpperInvariant(), [bill], null, false)!.Action);
        Assert.Equal(BillScanAction.AlreadyOpen, BillScanCheck.Of(Id, [bill], bill, false)!.Action);
        // Scanning a bill while another is open and busy asks to merge, carrying both orders.
        var merge = BillScanCheck.Of(Id, [bill, other], other, true)!;
        Assert.Equal((BillScanAction.AskMerge, bill, other, true), (merge.Action, merge.Found, merge.Current, merge.Busy));
        Assert.Equal(BillScanAction.ClosedInSystem, BillScanCheck.Of(Id, [Order(Id, 42, "Paid")], other, false)!.Action);
        Assert.Equal("№ 42", BillScanCode.Label(42, Id));
        // With no number, the label is an ellipsis plus the code's last six characters.
        Assert.Equal("…28950e", BillScanCode.Label(0, Id));
    }

    [Fact]
    public void A_fast_burst_is_a_scan_and_typing_is_not()
    {
        var burst = new HidBurst();
        // Keys 8 ms apart form one burst of 7 keys, with a largest gap of 8 ms.
        foreach (var (c, i) in "4601234".Select((c, i) => (c, i))) burst.Add(c, 1000 + i * 8);
        var scan = burst.Complete(1060, ScanSource.Scanner, null)!;
        Assert.Equal(("4601234", "hid", 7, 8.0), (scan.Raw, scan.Via, scan.HidTiming!.Keys, scan.HidTiming.MaxGapMs));
        Assert.Equal(0, burst.Count);

        // At 120 ms per key each key restarts the buffer, and a one-key buffer is not a scan.
        foreach (var (c, i) in "4601".Select((c, i) => (c, i))) burst.Add(c, 2000 + i * 120);
        Assert.Equal("1", burst.Text);   // each slow key starts again
        Assert.Null(burst.Complete(2400, ScanSource.Scanner, null));
    }

    [Fact]
    public void The_newest_claim_takes_scans_and_repeats_inside_the_window_drop()
    {
        var hub = new ScanHub(500, "till-1");
        var first = new List<string>();
        var second = new List<string>();
        using var a = hub.Claim(e => first.Add(e.Raw));
        var b = hub.Claim(e => second.Add(e.Raw));
        ScanEvent Scan(string code) => new() { Raw = code, Source = ScanSource.Camera, Via = "camera" };
        Assert.True(hub.Publish(Scan("111")));
        // The same code inside the 500 ms window is dropped.
        Assert.False(hub.Publish(Scan("111")));
        // Disposing the newest claim hands later scans back to the earlier one.
        b.Dispose();
        Assert.True(hub.Publish(Scan("222")));
        Assert.Equal(["111"], second);
        Assert.Equal(["222"], first);
    }
}
