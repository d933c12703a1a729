using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DravaTra.Data;
using DravaTra.Hall.Timeline;
using DravaTra.Icons;
using DravaTra.Stubs.AuthCloud;
using DravaTra.Stubs.CloudApi;
using DravaTra.Sync;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Social;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Platform;
using Garvora.Sync;

namespace DravaTra.Tests.Operations;

/// <summary>Sync status, the register's remote lock, its device report, bill merging and the glyphs.</summary>
public sealed class SyncAndDeviceTests
{
    /// <summary>
    /// Type and route are fixed. Only id, state, the money flag, creation time and payload vary
    /// between the records these tests build.
    /// </summary>
    private static CommandRecord Cmd(string id, CommandState state, bool money, long at, string payload = "{}") =>
        new() { OperationId = id, Type = "order.pay", Route = "signal:order", Financial = money, State = state, CreatedAtMs = at, PayloadJson = payload };

    [Fact]
    public void Sync_health_counts_money_waiting_and_asks_to_check_what_is_stuck_while_online()
    {
        // now is in milliseconds, while WindowOf takes seconds, hence the now / 1000 below.
        const long now = 10_000_000;
        // Two records carry money: a has been pending for 20 minutes with a 12.5 RUB payload, and
        // b is deferred with an empty payload. c failed and d is pending, both without money. d is
        // the one id named in the set passed to FromJournal.
        CommandRecord[] heads =
        [
            Cmd("a", CommandState.Pending, true, now - 20 * 60_000, """{"payload":{"amount":12.5,"currency":"RUB"}}"""),
            Cmd("b", CommandState.Deferred, true, now - 60_000), Cmd("c", CommandState.Failed, false, now), Cmd("d", CommandState.Pending, false, now),
        ];
        var window = PosSyncHealth.WindowOf(true, now / 1000 + 3600, now / 1000 + 1800, false);
        var s = PosSyncHealth.FromJournal(heads, new SyncStatus(3, 0), now, "L1", "i1", "windows", new HashSet<string> { "d" }, null, window,
            PosSyncHealth.StorageOf(10, 5));
        // Waiting is 3, following the SyncStatus count rather than the four heads. Incomplete
        // stays false while SyncStatus's second value is 0; the busy case below, with (4, 1),
        // flips it.
        Assert.Equal((3, false), (s.Waiting, s.Incomplete));
        // The same state gives "check" when online and "renew" when offline, both at Attention.
        Assert.Equal(new PosSyncHealth.Advice(PosSyncHealth.Risk.Attention, "check"), PosSyncHealth.NextStep(s, true, now));
        Assert.Equal(new PosSyncHealth.Advice(PosSyncHealth.Risk.Attention, "renew"), PosSyncHealth.NextStep(s, false, now));
        // A cloud receipt stamped at now lowers the risk to Watch with the step "sending".
        Assert.Equal(new PosSyncHealth.Advice(PosSyncHealth.Risk.Watch, "sending"), PosSyncHealth.NextStep(s with { LastCloudReceiptMs = now }, true, now));
        // Both time formatters return constants, so only the tags and the money text are checked.
        var lines = PosSyncHealth.Lines(s, PosSyncHealth.NextStep(s, true, now), PosText.En, ms => "T", ms => "D");
        Assert.Equal(["pos-sync-health-queue", "pos-sync-health-money", "pos-sync-health-money-unknown", "pos-sync-health-bridge",
            "pos-sync-health-window", "pos-sync-health-last-cloud"], lines.Select(l => l.Tag));
        // Either decimal separator is accepted, so the check holds in any culture; 12.5 is shown
        // with two decimals.
        Assert.Matches(@"12[.,]50 RUB", lines[1].Text);
        // With every optional input null, a status of (4, 1) yields Incomplete and the step
        // "review".
        var busy = PosSyncHealth.FromJournal(null, new SyncStatus(4, 1), now, null, null, null, null, null, null, null);
        Assert.Equal((4, true, "review"), (busy.Waiting, busy.Incomplete, PosSyncHealth.NextStep(busy, true, now).Step));
    }

    [Fact]
    public async Task Remote_lock_shows_from_the_kept_list_and_an_acknowledgement_puts_the_register_back_in_service()
    {
        // The temp directory holds both the auth secret store and the register cache.
        var dir = Directory.CreateTempSubdirectory("registers-").FullName;
        using var authCloud = new AuthCloudStandIn("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
        await using var api = await CloudApiServer.StartAsync();
        var apiBase = authCloud.ApiBase;
        var auth = new AuthServices(new AuthHttp(), new DpapiSecretStore(Path.Combine(dir, "auth"), "test"),
            () => new BrandInfo { ApiBase = apiBase, WsUrl = "", AdminWebBase = "", Circuit = default, DataBucket = "data" },
            new SocialAppConfig("win-pos", "dravatra"), dataDir: dir);
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        apiBase = api.ApiBase;
        var cache = new FilePosRegisterCache(() => dir);
        // A cached document for location L1 whose dev1 entry has a lock mark and a screen
        // diagonal.
        cache.Save("L1", """{"registers":{"dev1":{"lock":{"at":"2030-05-04T10:00:00Z","by":{"name":"Olga"},"reason":"audit"},"screenDiag":{"in":15.6}}}}""");
        // The device id dev1 selects that entry of the document.
        var ctl = new PosRegisterController(new PosRegistersRepository(auth.Storage, auth.Sessions), cache, "dev1");

        // Bind fills the screen from the cache alone: Active, with the lock's time, author and
        // reason.
        ctl.Bind("L1");
        Assert.Equal(new PosRegisterScreen(PosRegisterState.Active, new PosRegisterMark("2030-05-04T10:00:00Z", "Olga", "audit")), ctl.Screen.Value);
        Assert.Equal(15.6, ctl.CashierScreenDiag.Value!.In);
        // Acknowledging returns true and clears the lock from both the screen state and the cached
        // document.
        Assert.True(await ctl.AcknowledgeLockAsync("L1"));
        Assert.Equal(PosRegisterState.None, ctl.Screen.Value.State);
        Assert.DoesNotContain("lock", cache.Doc("L1"));
        Assert.Equal(PosRegisterState.Retired, PosRegisterControl.ScreenOf(JsonNode.Parse("""{"status":"retired"}""")!.AsObject()).State);
        // Parse trims spaces and a trailing inch mark and accepts a comma decimal. "120" gives
        // null.
        Assert.Equal((15.6, (double?)null), (PosScreenDiag.Parse(" 15,6\" ")!.Value, PosScreenDiag.Parse("120")));
    }

    [Fact]
    public void Device_report_is_news_once_its_essence_changed_and_settled()
    {
        // One gate serves all four offers, so later answers can depend on earlier calls.
        var gate = new PosDeviceReportGate();
        var t0 = DateTimeOffset.Parse("2030-05-04T10:00:00Z");
        // Reports differ in the "at" stamp on each call. The Quiet answer at 15 s shows that a new
        // stamp alone is not a change.
        JsonObject Report(int monitors, DateTimeOffset at) => new() { ["monitors"] = monitors, ["at"] = at.ToString("O") };
        Assert.Equal(PosDeviceOffer.First, gate.Offer(null, Report(1, t0), t0));
        Assert.Equal(PosDeviceOffer.Quiet, gate.Offer(Report(1, t0), Report(1, t0.AddSeconds(15)), t0.AddSeconds(15)));
        // At 20 s the monitor count differs, yet the answer is still Quiet.
        Assert.Equal(PosDeviceOffer.Quiet, gate.Offer(Report(1, t0), Report(2, t0.AddSeconds(20)), t0.AddSeconds(20))); // too soon after the first
        // Both reports passed here have two monitors, yet the answer is Changed. The result comes
        // from the gate's own state from the 20 s call plus the time elapsed, not from comparing
        // these two arguments alone.
        Assert.Equal(PosDeviceOffer.Changed, gate.Offer(Report(2, t0), Report(2, t0.AddSeconds(45)), t0.AddSeconds(45)));
    }

    [Fact]
    public void Merge_moves_the_right_bill_and_every_glyph_is_a_well_formed_path()
    {
        var current = new OrderSummary { OrderId = "o1", OrderNumber = 7, TotalAmount = 30 };
        // Bill #9 with the numbers 3 and 12; the confirm text below shows the 12.
        var other = new BillMergeBill(new OrderSummary { OrderId = "o2", OrderNumber = 9 }, "#9", 3, 12);
        var options = new BillMergeOptions(current, "#7", [other], []);
        var pull = new BillMergeChoice(BillMergeKind.MergeBill, other, null);
        // A MergeBill choice pairs the other bill as source with the current bill as target and
        // labels it "merge #9 → #7".
        Assert.Equal(new BillMergePair(other.Order, current, "merge #9 → #7"), BillMergePick.MergePair(options, pull));
        // TransferBill reverses the direction, so the other bill becomes the target.
        Assert.Equal(other.Order, BillMergePick.MergePair(options, pull with { Kind = BillMergeKind.TransferBill })!.Target);
        Assert.Same(current, BillMergePick.PrecheckTarget(options, pull));
        // TableBills with no bill gives no pair.
        Assert.Null(BillMergePick.MergePair(options, new BillMergeChoice(BillMergeKind.TableBills, null, null)));
        Assert.False(BillMergePick.NeedsNetwork(BillMergeKind.MergeTable));
        Assert.Equal("Move all items of #9 (12) into this bill? #9 will close.",
            BillMergePick.ConfirmText(PosHallTimelineTexts.ForLocale("en"), options, pull, v => v.ToString()));

        // Expected numeric arguments per SVG path command. The test requires Z to have none and
        // every other command a positive multiple, which allows repeated argument groups.
        var arity = new Dictionary<char, int> { ['M'] = 2, ['L'] = 2, ['H'] = 1, ['V'] = 1, ['C'] = 6, ['S'] = 4, ['A'] = 7, ['Z'] = 0 };
        // Matching ignores case, so relative lowercase commands are checked against the same
        // arity.
        foreach (var name in Enum.GetValues<PosIconName>())
            foreach (Match m in Regex.Matches(PosIcons.PathData(name), @"([MLHVCSAZ])([^MLHVCSAZ]*)", RegexOptions.IgnoreCase))
            {
                // Each number is counted from the text between one command letter and the next.
                var args = Regex.Matches(m.Groups[2].Value, @"-?\d*\.?\d+").Count;
                var n = arity[char.ToUpperInvariant(m.Groups[1].Value[0])];
                // The failure message names the icon and the offending segment.
                Assert.True(n == 0 ? args == 0 : args > 0 && args % n == 0, $"{name}: {m.Value}");
            }
        // A snake_case name parses to its enum member; the purely numeric "42" is rejected.
        Assert.True(PosIcons.TryParse("credit_card", out var card) && card == PosIconName.CreditCard);
        Assert.False(PosIcons.TryParse("42", out _));
    }
}
