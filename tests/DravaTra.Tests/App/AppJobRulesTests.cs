/*
 * Tests the app's screen-free rules by building inputs in memory and asserting the outputs. The
 * rules covered are start-step budgets, the launch place after a device sign-in, workstation lock
 * levels on an injected clock, discard prompts, category arranging, photo and picture decode
 * sizes, timeline tap spans, kitchen print planning and phone handoff. The small helpers supply a
 * capturing log, a four-category menu, order commands and a handoff login and card. No test
 * depends on another, and the only shared value is the static Login.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using DravaTra.App.Companions;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.App.Ui.Resources;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using Garvora.Auth;
using Garvora.Core.Signal;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.UI.Controls;

namespace DravaTra.Tests.App;

/// <summary>The app's own job rules (DravaTra.App sources without WPF, linked into this project).</summary>
public sealed class AppJobRulesTests
{
    /// <summary>
    /// Keeps each write as level and message and drops the category and error, so tests can check
    /// which level a step was logged at and that the step's name is in the text.
    /// </summary>
    private sealed class Log : ICoreLog
    {
        public readonly List<(CoreLogLevel Level, string Text)> Lines = [];
        public void Write(CoreLogLevel level, string category, string message, Exception? error = null) => Lines.Add((level, message));
    }

    // 2.1: a start step that outlives the budget leaves the shell open and is logged; a failed one is logged as a warning.
    [Fact]
    public async Task Start_steps_wait_only_within_the_budget()
    {
        var log = new Log();
        var slow = new TaskCompletionSource();
        // The TaskCompletionSource is never completed, so its task is still pending when the 30 ms
        // budget ends. WithinAsync gives false and logs "owner" at Info.
        Assert.False(await PosStartBudget.WithinAsync(slow.Task, Stopwatch.StartNew(), TimeSpan.FromMilliseconds(30), log, "owner"));
        Assert.Contains(log.Lines, l => l.Level == CoreLogLevel.Info && l.Text.Contains("owner"));

        // A task that has already failed counts as finished within the budget, so the result is
        // true, but the failure is logged at Warn with the step name.
        Assert.True(await PosStartBudget.WithinAsync(Task.FromException(new IOException("down")), Stopwatch.StartNew(), TimeSpan.FromSeconds(1), log, "roles"));
        Assert.Contains(log.Lines, l => l.Level == CoreLogLevel.Warn && l.Text.Contains("roles"));
    }

    // 2.3: the place chosen on the phone keeps a trimmed location and drops a malformed workspace id.
    [Fact]
    public void Launch_place_from_a_device_sign_in()
    {
        // The identity's second value "  m1 " is trimmed into the place's first field, and
        // "front_1" is kept as the second.
        Assert.Equal(new PosLaunchPlace("m1", "front_1"), PosLaunchPlace.From(new DeviceCodeIdentity("front_1", "  m1 ")));
        // "1pos" becomes null while "m1" is kept, so a malformed workspace id drops only that part
        // and not the whole place.
        Assert.Equal(new PosLaunchPlace("m1", null), PosLaunchPlace.From(new DeviceCodeIdentity("1pos", "m1")));
        // A location that trims to empty gives no place at all.
        Assert.Null(PosLaunchPlace.From(new DeviceCodeIdentity("front", " ")));
    }

    // 2.11: the workstation lock levels, maintenance with its 30-minute relock, and who needs an admin.
    [Fact]
    public void Workstation_lock_runs_through_sign_in_lock_and_timed_maintenance()
    {
        // The state reads time only through this lambda, so assigning now moves its clock without
        // waiting. 1,800,000 is the 30 minutes named above, counted in milliseconds.
        long now = 0;
        var ws = new PosWorkstationState(true, () => now);
        Assert.Equal(PosWorkstationLevel.SignIn, ws.Level);
        ws.SetSignedIn(true);
        // After sign-in the level leaves SignIn and the workstation is locked, with a plan that
        // keeps the window topmost.
        Assert.True(ws.Locked);
        Assert.True(ws.Plan.Topmost);

        Assert.True(ws.EnterMaintenance());
        Assert.Equal(PosWorkstationLevel.Maintenance, ws.Level);
        now = 1_799_999;
        // At 1,799,999 the relock is one unit short and Tick reports no change. At 1,800,000 it
        // fires and the level falls back to Locked, so the boundary is inclusive.
        Assert.False(ws.Tick());
        now = 1_800_000;
        Assert.True(ws.Tick());
        Assert.Equal(PosWorkstationLevel.Locked, ws.Level);

        ws.Close();
        Assert.Equal(PosWorkstationLevel.Off, ws.Level);
        // Once closed, the level is Off and maintenance can no longer be entered.
        Assert.False(ws.EnterMaintenance());

        Assert.True(PosWorkstationLock.NeedsAdmin(PosWorkstationAction.Enable, false));
        Assert.False(PosWorkstationLock.NeedsAdmin(PosWorkstationAction.Relock, true));
        // Exit needs an admin exactly when the second argument is true: the Select maps false to
        // false and true to true.
        Assert.Equal(new[] { false, true }, new[] { false, true }.Select(on => PosWorkstationLock.NeedsAdmin(PosWorkstationAction.Exit, on)));
    }

    // 2.15 / 3.22: new order asks only with unsent lines; the sign-out message lists only what applies.
    [Fact]
    public void Discarding_a_ticket_asks_with_only_the_parts_that_apply()
    {
        var tx = new PosDiscardAskTexts();
        // An active ticket with no lines does not ask before a new order.
        Assert.False(PosDiscardAsk.NewOrderAsks(new TakingUi { Active = true }));
        // A null ticket counts as zero unsent lines.
        Assert.Equal(0, PosDiscardAsk.UnsentLines(null));

        // With 3 items, true and 0 operations, the ticket sentence and the shift sentence are
        // joined by a blank line, and no operations part is added.
        Assert.Equal(
            "The ticket in progress (3 items) will be lost. Nothing has been sent to the kitchen.\n\nThe cash shift stays open.",
            PosDiscardAsk.SignOutMessage(tx, 3, true, 0));
        // When no part applies (0 items, false, -1 operations), the message is empty.
        Assert.Equal("", PosDiscardAsk.SignOutMessage(tx, 0, false, -1));
        // When only the 2 operations apply, the message opens with them.
        Assert.StartsWith("2 operations", PosDiscardAsk.SignOutMessage(tx, 0, false, 2));
        Assert.Equal(tx.Stay, PosDiscardAsk.CancelLabel(tx, 1));
        Assert.Equal("Remove: Cola", tx.RemoveLineName("Cola"));
    }

    /// <summary>
    /// Food has two children, pizza and then pasta, and drinks is a second top-level category. All
    /// are empty. The arrange test depends on pizza coming first here so that the saved re-order
    /// shows.
    /// </summary>
    private static TakingUi Menu() => new()
    {
        Active = true,
        Categories =
        [
            new CdnCategory { Id = "food", Name = "Food", Items = [] },
            new CdnCategory { Id = "pizza", Name = "Pizza", ParentId = "food", Items = [] },
            new CdnCategory { Id = "pasta", Name = "Pasta", ParentId = "food", Items = [] },
            new CdnCategory { Id = "drinks", Name = "Drinks", Items = [] },
        ],
    };

    // 3.36: a saved arrangement re-orders the categories; a drag moves only inside its sibling group.
    [Fact]
    public void Arranged_categories_follow_the_saved_layer_and_drags_stay_among_siblings()
    {
        var ui = Menu();
        IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> layers =
            [new Dictionary<string, IReadOnlyList<string>> { ["food"] = ["pasta", "pizza"] }];
        var arranged = PosCategoryArrangeRules.Order(ui, layers);
        // The layer maps food to [pasta, pizza]. Only those two children swap: food and drinks
        // keep their places, giving food, pasta, pizza, drinks.
        Assert.Equal(["food", "pasta", "pizza", "drinks"], arranged.Categories.Select(c => c.Id));
        // With no layers, the very same TakingUi instance comes back.
        Assert.Same(ui, PosCategoryArrangeRules.Order(ui, []));
        // Key writes a layer as parent, colon, then the children joined by commas.
        Assert.Equal("food:pasta,pizza", PosCategoryArrangeRules.Key(layers));

        // The drilldown area is opened at food so that PlaceAt sees food's children as the sibling
        // group.
        var area = TakingScreen.Compute(arranged, PosCategoryNavMode.Drilldown, "food", false, "", null);
        // Dropping pizza onto pasta gives 0, which is pasta's index in the arranged order.
        Assert.Equal(0, PosCategoryArrangeRules.PlaceAt(area, "pizza", "pasta"));
        // Drinks is outside food's group, and a drop onto pizza itself is no move, so both give
        // null.
        Assert.Null(PosCategoryArrangeRules.PlaceAt(area, "pizza", "drinks"));
        Assert.Null(PosCategoryArrangeRules.PlaceAt(area, "pizza", "pizza"));
    }

    // 3.1: menu photos decode within the width and the pixel cap, keeping the aspect ratio.
    [Fact]
    public void Menu_photo_decode_plan_keeps_the_aspect_and_the_pixel_cap()
    {
        var cap = PhotoDecodePlanner.MenuPixelCap(800);
        // A 4000×3000 photo at width 800 scales to 800×600, keeping 4:3, and the byte size is 4
        // per pixel.
        Assert.Equal(new PhotoDecodePlan(800, 600, 800L * 600 * 4, true), PhotoDecodePlanner.Plan(4000, 3000, 800, cap));
        var tall = PhotoDecodePlanner.Plan(800, 6400, 800, cap);
        // An 800×6400 strip keeps a height of more than 7 times its width while staying within the
        // pixel cap.
        Assert.True(tall.Pixels <= cap && tall.Height > tall.Width * 7);
        // With no source width, the plan has height 0, flag false and a byte size of 800×800×4.
        Assert.Equal(new PhotoDecodePlan(800, 0, 800L * 800 * 4, false), PhotoDecodePlanner.Plan(null, 300, 800, cap));
    }

    // 1.2 / customer screen: pictures decode into a bucketed box, never upscaled, within the pixel cap.
    [Fact]
    public void Customer_screen_pictures_fit_a_bucketed_box()
    {
        // 300×200 at scale 1.5 is 450×300. The box rounds this up to 512×320, both multiples of
        // 64.
        Assert.Equal((512, 320), CustomerScreenImagePlan.Box(300, 200, 1.5));
        // Here a NaN width gives the 1920×1088 box whatever the height and scale.
        Assert.Equal((1920, 1088), CustomerScreenImagePlan.Box(double.NaN, 200, 2));
        // 4000×3000 into a 1024×768 box scales down to exactly fill it.
        Assert.Equal(new PhotoDecodePlan(1024, 768, 1024L * 768 * 4, true), CustomerScreenImagePlan.Fit(4000, 3000, 1024, 768));
        // 7680×4320 stops at 3840×2160 even though the box is 7680 wide, so a limit below the box
        // still applies.
        Assert.Equal(new PhotoDecodePlan(3840, 2160, 3840L * 2160 * 4, true), CustomerScreenImagePlan.Fit(7680, 4320, 7680, 7680));
        // A 200×100 picture in a larger box stays 200×100 and is not upscaled.
        Assert.Equal(new PhotoDecodePlan(200, 100, 200L * 100 * 4, true), CustomerScreenImagePlan.Fit(200, 100, 1024, 768));
    }

    // 3.43: timeline bars get tappable spans of at least the floor; crowded bars share a cluster.
    [Fact]
    public void Timeline_bars_get_finger_sized_spans_and_crowded_ones_cluster()
    {
        // Spans come back in input order, so spans[0] belongs to the bar at 130.
        var spans = TimelineHitLayout.Layout([new(130, 10), new(100, 10)], 400);
        Assert.Equal((76d, 44d), (spans[1].Left, spans[1].Width));
        // Both 10-wide bars widen to 44. Their widened spans would overlap, so they are laid edge
        // to edge, 76–120 and 120–164, meeting at 120.
        Assert.Equal((120d, 44d), (spans[0].Left, spans[0].Width));

        var crowded = TimelineHitLayout.Layout([new(100, 4), new(106, 4), new(112, 4)], 400);
        Assert.True(crowded[1].Cramped);
        // The first two 4-wide bars share cluster 0, while the third gets -1. The cluster covers 0
        // to 111.
        Assert.Equal((0, 0, -1), (crowded[0].Cluster, crowded[1].Cluster, crowded[2].Cluster));
        Assert.Equal((0d, 111d), (crowded[1].ClusterLeft, crowded[1].ClusterWidth));
        // A movement of 12 in either direction still counts as a tap and 13 does not, so 12 is
        // inclusive.
        Assert.True(TimelineHitLayout.IsTap(12, -12));
        Assert.False(TimelineHitLayout.IsTap(13, 0));
    }

    /// <summary>
    /// Every command targets order o1 at loc-1 and differs only in action and payload.
    /// </summary>
    private static SignalCommand Cmd(string action, JsonObject payload) => new(new SignalTarget.Order("o1", action), "loc-1", payload);

    // 7.1: the print-on-save setting picks the plan; the sent commands name the touched lines; relay and LAN answers map to a state.
    [Fact]
    public void Kitchen_print_plan_from_setting_commands_and_printer_answers()
    {
        var ask = PosKitchenPrintPlan.PrintOnSaveOf("""{"sharedTerminal":{"printOnSave":"ask"}}""");
        Assert.Equal("ask", ask);
        Assert.Equal("stations", PosKitchenPrintPlan.PrintOnSaveOf("{bad"));
        // Unreadable JSON and an unknown value both fall back to "stations".
        Assert.Equal("stations", PosKitchenPrintPlan.PrintOnSaveOf("""{"sharedTerminal":{"printOnSave":"loud"}}"""));
        Assert.Equal(PosKitchenPlanKind.Receipt, PosKitchenPrintPlan.PlanOf(ask, 0));
        Assert.Equal(PosKitchenPlanKind.Stations, PosKitchenPrintPlan.PlanOf(ask, 2));
        // "off" gives no plan even with 2. "ask" gives Receipt for 0 and Stations for 2.
        Assert.Equal(PosKitchenPlanKind.None, PosKitchenPrintPlan.PlanOf("off", 2));

        var touched = PosKitchenPrintPlan.Touched(
        [
            Cmd("create", new JsonObject { ["items"] = new JsonArray(new JsonObject { ["lineId"] = "a" }, new JsonObject { ["qty"] = 1 }) }),
            Cmd("update", new JsonObject { ["items"] = new JsonArray(new JsonObject { ["lineId"] = "x" }), ["itemChanges"] = new JsonArray(new JsonObject { ["lineId"] = "b" }) }),
        ]);
        // The create's lines come from items, and its item without a lineId adds nothing. The
        // update's lines come from itemChanges, so "x" in its items is not counted.
        Assert.Equal(["a", "b"], touched.LineIds.Order());
        Assert.False(touched.All);
        // An update with no line data marks All, so the whole order counts as touched.
        Assert.True(PosKitchenPrintPlan.Touched([Cmd("update", new JsonObject { ["status"] = "cancelled" })]).All);

        // queued wins over an error field.
        Assert.Equal(("queued", (string?)null), PosKitchenPrintPlan.FromRelay(new JsonObject { ["queued"] = true, ["error"] = "x" }));
        Assert.Equal(("failed", (string?)"jam"), PosKitchenPrintPlan.FromRelay(new JsonObject { ["error"] = "jam" }));
        // An answer with ok false and no error text gets the fixed text "relay: not ok".
        Assert.Equal(("failed", (string?)"relay: not ok"), PosKitchenPrintPlan.FromRelay(new JsonObject { ["ok"] = false }));
        // An answer that is not an object counts as printed.
        Assert.Equal("printed", PosKitchenPrintPlan.FromRelay(JsonValue.Create(1)!).State);
        // An unreachable LAN printer gives null and no state. A missing printer fails and a
        // deduped job counts as printed.
        Assert.Null(PosKitchenPrintPlan.FromLan(new LanPrintOutcome.Unreachable("timeout")));
        Assert.Equal(("failed", (string?)"no printer"), PosKitchenPrintPlan.FromLan(new LanPrintOutcome.NoPrinter()));
        Assert.Equal("printed", PosKitchenPrintPlan.FromLan(new LanPrintOutcome.Deduped())!.Value.State);
    }

    /// <summary>
    /// The login's app, platform and roles match Card's, so only the card's locations, the self
    /// flag and the names decide the outcome.
    /// </summary>
    private static readonly PairDeviceLogin Login = new("ABCD1234", "till", "android", ["device", "self"], 0);

    private static HandoffCard Card(bool selfAllowed = true, params string[] locations) => new()
    {
        State = "pending", AppId = "till", Platform = "android", DeviceName = "Anna's phone",
        As = ["device", "self"], SelfAllowed = selfAllowed, Locations = locations,
    };

    // 15.2: taking the register on a phone: the station decides approval from the card, the D2 setting and its location.
    [Fact]
    public void Phone_handoff_decision_follows_card_setting_and_location()
    {
        // The station location stays loc-1 and the login stays Login, so each case varies only the
        // session, the D2 setting, the card, the lookup error and the device name.
        HandoffDecision Decide(HandoffSession s, HandoffD2 d2, HandoffCard? card, string? error = null, string? name = "Anna's phone") =>
            PhoneHandoffRules.Decide(s, d2, name, "loc-1", Login, card, error);

        Assert.Equal(new HandoffDecision(HandoffAction.ApproveDevice, PhoneHandoffRules.ApprovedDevice), Decide(HandoffSession.Human, HandoffD2.Device, Card(true, "loc-1")));
        // The same card listing only loc-2 is sent to the cashier with reason device_not_allowed.
        Assert.Equal(new HandoffDecision(HandoffAction.AskCashier, null!, "device_not_allowed"), Decide(HandoffSession.Human, HandoffD2.Device, Card(true, "loc-2")));
        Assert.Equal(HandoffAction.ShowAdminQr, Decide(HandoffSession.Human, HandoffD2.Self, Card(false)).Action);
        Assert.Equal(HandoffAction.AskCashier, Decide(HandoffSession.Human, HandoffD2.Ask, Card()).Action);
        // A device name that differs from the card's gives card_mismatch.
        Assert.Equal("card_mismatch", Decide(HandoffSession.Human, HandoffD2.Device, Card(), name: "Bob").Reason);
        Assert.Equal("lookup_network_error", Decide(HandoffSession.Human, HandoffD2.Device, null, "network_error").Reason);
        // With no card, a network_error becomes lookup_network_error, and no error at all becomes
        // lookup_not_pending.
        Assert.Equal("lookup_not_pending", Decide(HandoffSession.Human, HandoffD2.Device, null).Reason);
        Assert.Equal(HandoffAction.ShowAdminQr, Decide(HandoffSession.Code, HandoffD2.Device, Card()).Action);
        // An offline session skips the handoff whatever the card says.
        Assert.Equal(PhoneHandoffRules.Skipped, Decide(HandoffSession.Offline, HandoffD2.Device, Card()).Outcome);
        // With no device name and no login, only confirming the pairing is offered.
        Assert.Equal(HandoffAction.ConfirmPairOnly, PhoneHandoffRules.Decide(HandoffSession.Human, HandoffD2.Device, null, "loc-1", null, Card(), null).Action);
    }

    // 15.1 / 15.2: the QR the station paints and the heartbeat's pair list.
    [Fact]
    public void Pair_links_become_https_and_heartbeat_pairs_are_read_leniently()
    {
        // The query v=2 moves into the fragment ahead of the rest, and the host of the is value
        // becomes the https host.
        Assert.Equal("https://pos.example.com/pair#v=2&is=pos.example.com/x&k=1", PhoneHandoffRules.HttpsOf("garvora://pair?v=2#is=pos.example.com/x&k=1"));
        // An is value of localhost:80 gives no https link.
        Assert.Null(PhoneHandoffRules.HttpsOf("garvora://pair?v=2#is=localhost:80&k=1"));
        Assert.Equal(("garvora://pair?v=2#k=1", false), PhoneHandoffRules.QrToShow("garvora://pair?v=2#k=1", "http://x/pair#v=1"));
        Assert.Equal("ABCD-1234", PhoneHandoffRules.FormatCode("ABCD1234"));
        // The trailing slash of the base is dropped, a blank language becomes "en", and "AB 12" is
        // percent-encoded as AB%2012.
        Assert.Equal("https://admin.example/en/device-login#c=AB%2012", PhoneHandoffRules.AdminDeviceLoginUrl("https://admin.example/", " ", "AB 12"));

        var pairs = PhoneHandoffRules.ParsePairs(JsonNode.Parse("""
            {"pairs":[{"pairId":"p1","state":"waiting","expiresAt":1700000000.9,
                       "deviceLogin":{"appId":"till","platform":"ios","as":["device",3]}},
                      {"pairId":"p2"},{"pairId":"p3","state":"done","deviceLogin":{"appId":"till"}}]}
            """)!.AsObject());
        // p2 has no state and is dropped, while p1 and p3 are kept.
        Assert.Equal(["p1", "p3"], pairs.Select(p => p.PairId));
        // 1700000000.9 is cut to 1700000000, not rounded.
        Assert.Equal(1700000000, pairs[0].ExpiresAt);
        // The non-string role 3 is skipped.
        Assert.Equal(["device"], pairs[0].DeviceLogin!.As);
        // p3's deviceLogin, which has only appId, reads as null.
        Assert.Null(pairs[1].DeviceLogin);
    }
}
