/*
 * Covers the pure rules behind the order-taking screen. TakingScreen computes the menu area from a
 * TakingUi value, a navigation mode, the active category, a subtree flag and search text.
 * Alongside it are checked the submit button kind, the void gate's ask-answer-approve sequence,
 * the numpad and hotkey editing, mixed cash/card tender, line notes, moves and check discounts.
 * The file also covers the remote approval flow, which polls the cloud API server until an
 * approver answers. Last comes the location settings cache, which reads each location at most once
 * and keeps defaults when a read fails.
 */
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Stubs.CloudApi;
using DravaTra.Taking;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.Tests.Taking;

public sealed class TakingRulesTests
{
    private static CdnMenuItem Item(string id) => new() { Id = id, Name = id, Price = 1 };

    /// <summary>
    /// The tree has two levels: "food" is a root with no items of its own and two children, pizza
    /// with two items and pasta with one. "drinks" is a second root.
    /// </summary>
    private static TakingUi Menu() => new()
    {
        Active = true,
        Categories =
        [
            new CdnCategory { Id = "food", Name = "Food", Items = [] },
            new CdnCategory { Id = "pizza", Name = "Pizza", ParentId = "food", Items = [Item("margherita"), Item("diavola")] },
            new CdnCategory { Id = "pasta", Name = "Pasta", ParentId = "food", Items = [Item("carbonara")] },
            new CdnCategory { Id = "drinks", Name = "Drinks", Items = [Item("cola")] },
        ],
    };

    [Fact]
    public void The_menu_area_drills_into_categories_and_search_spans_them_all()
    {
        var ui = Menu();
        // With an empty active id, only categories without a ParentId appear as drill children.
        var root = TakingScreen.Compute(ui, PosCategoryNavMode.Drilldown, "", false, "", null);
        Assert.Equal(["food", "drinks"], root.Drill.Kids.Select(k => k.Id));
        Assert.False(root.Drill.ShowBack);

        var food = TakingScreen.Compute(ui, PosCategoryNavMode.Drilldown, "food", false, "", null);
        Assert.Equal(["pizza", "pasta"], food.Drill.Kids.Select(k => k.Id));
        // The count covers every item below food: 2 pizza + 1 pasta = 3.
        Assert.Equal(3, food.Drill.AllInLevelCount);
        Assert.Equal(("", false), TakingScreen.DrillUp(food));

        // The true flag shows food's subtree. Drilling up from that view lands on food with the
        // flag off, not on the root.
        var subtree = TakingScreen.Compute(ui, PosCategoryNavMode.Drilldown, "food", true, "", null);
        Assert.Equal(["pizza", "pasta"], subtree.Shown.Select(c => c.Id));
        Assert.Equal(("food", false), TakingScreen.DrillUp(subtree));

        // The search text "  DIAV " matches "diavola" after trimming and ignoring case. The match
        // is found even though "drinks" is the active strip category, so search spans every
        // category.
        var found = TakingScreen.Compute(ui, PosCategoryNavMode.Strip, "drinks", false, "  DIAV ", TakingScreen.SearchIndex(ui, true));
        Assert.Equal("diavola", Assert.Single(Assert.Single(found.Shown).Items).Id);
        // An active id that no category has falls back to "".
        Assert.Equal("", TakingScreen.Compute(ui, PosCategoryNavMode.Strip, "gone", true, "", null).ActiveId);
        // Trail walks from the root down to pizza, giving its ancestors in order.
        Assert.Equal(["Food", "Pizza"], food.Nav.Trail(food.Tree, "pizza").Select(c => c.Name));
    }

    [Fact]
    public void The_ticket_button_sends_at_tables_and_pays_at_the_counter()
    {
        var ui = Menu() with { Location = new() { Id = "l" }, Lines = [new() { LineId = "1", ItemId = "cola", Name = "Cola", Quantity = 2 }] };
        // Each line here isolates one input. A counter pays and a table sends. A table ticket with
        // no lines gives Nothing. With no location, the result is DemoSubmit even at the counter.
        Assert.Equal(SubmitKind.Pay, TakingScreen.SubmitKindOf(ui, PosServiceMode.Counter));
        Assert.Equal(SubmitKind.Send, TakingScreen.SubmitKindOf(ui, PosServiceMode.Table));
        Assert.Equal(SubmitKind.Nothing, TakingScreen.SubmitKindOf(ui with { Lines = [] }, PosServiceMode.Table));
        Assert.Equal(SubmitKind.DemoSubmit, TakingScreen.SubmitKindOf(ui with { Location = null }, PosServiceMode.Counter));
        Assert.Equal(2, TakingScreen.QtyByItem(ui.Lines)["cola"]);
        // One guest cannot go lower, so GuestsMinus answers null.
        Assert.Null(TakingScreen.GuestsMinus(1));
    }

    [Fact]
    public async Task A_void_asks_the_reason_then_a_manager_and_stops_when_either_declines()
    {
        string? asked = null;
        ReceiptApproval? manager = new() { BySub = "m1", ByName = "Mia" };
        // The approval callback captures manager by reference, so setting it to null later makes
        // approval decline.
        var gate = new TakingVoidGate(d => { asked = d; return Task.FromResult(manager); });
        var policy = new VoidPolicy(RequireReason: true, WasteChoice: true, NeedsApproval: true);

        // GateAsync stays pending until Answer is called. Meanwhile Ask holds the question, and it
        // clears to null once the question is answered.
        var pending = gate.GateAsync(new VoidAsk(["Soup"], policy));
        Assert.NotNull(gate.Ask.Value);
        Assert.False(TakingVoidGate.CanConfirm(policy, "  "));
        // Compose trims the reason, so " Guest left " is stored as "Guest left".
        gate.Answer(TakingVoidGate.Compose(policy, " Guest left ", VoidDisposition.Waste));
        var verdict = await pending;
        Assert.Equal(("Guest left", VoidDisposition.Waste, "m1"), (verdict!.Reason, verdict.Disposition, verdict.Approval!.BySub));
        Assert.Equal("🚫 Soup · Guest left", asked);
        Assert.Null(gate.Ask.Value);

        pending = gate.GateAsync(new VoidAsk(["Soup"], policy));
        // A null answer cancels the void, with no approval asked.
        gate.Answer(null);
        Assert.Null(await pending);
        manager = null;
        // With no reason and no waste choice in the policy, the gate asks no question and goes
        // straight to approval, which now declines.
        Assert.Null(await gate.GateAsync(new VoidAsk(["Tea"], policy with { RequireReason = false, WasteChoice = false })));
        // An approval stamp without BySub maps to no taking approval.
        Assert.Null(TakingApprovals.ToTaking(new ReceiptApproval()));
    }

    [Fact]
    public void Keys_edit_fields_and_the_scan_buffer()
    {
        // On an empty field the decimal key gives "0" plus the separator. When the allow flag is
        // false, the decimal key leaves the text as it was.
        Assert.Equal("0,", PosNumpad.Edit("", PosNumpadKey.Decimal, true, ",", false, 14));
        Assert.Equal("12", PosNumpad.Edit("12", PosNumpadKey.Decimal, false, ",", false, 14));
        // A lone "0" is replaced by the typed digit rather than extended.
        Assert.Equal("7", PosNumpad.Edit("0", PosNumpadKey.D7, false, ".", false, 14));
        // With the fifth argument true, the key replaces the whole content: "123" becomes "9".
        Assert.Equal("9", PosNumpad.Edit("123", PosNumpadKey.D9, false, ".", true, 14));
        // The last argument caps the length, so a third digit on "12" is dropped.
        Assert.Equal("12", PosNumpad.Edit("12", PosNumpadKey.D3, false, ".", false, 2));
        Assert.Equal(12, PosNumpad.BufferQty("12"));
        // "1000" is out of range for a buffered quantity and gives null.
        Assert.Null(PosNumpad.BufferQty("1000"));

        Assert.Equal(PosHotkey.Submit, PosHotkeys.ResolveTaking(new PosKeyStroke("F12", false, false, false), PosKeyField.SingleLine));
        Assert.Null(PosHotkeys.ResolveTaking(new PosKeyStroke("Delete", false, false, false), PosKeyField.SingleLine));
        // In a multi-line field, Enter confirms the dialog only with the first modifier flag set.
        Assert.True(PosHotkeys.IsDialogConfirm(new PosKeyStroke("Enter", true, false, false), PosKeyField.MultiLine));
        Assert.False(PosHotkeys.IsDialogConfirm(new PosKeyStroke("Enter", false, false, false), PosKeyField.MultiLine));
        // With no current line, moving by -1 selects the last one, and moving past the end gives
        // null.
        Assert.Equal("b", PosHotkeys.MoveLine(["a", "b"], null, -1));
        Assert.Null(PosHotkeys.MoveLine(["a", "b"], "b", 1));
    }

    [Fact]
    public void A_cash_and_card_split_must_add_up_to_the_due()
    {
        // The card part is left blank and not typed, so it fills the remainder: 30 - 10 = 20.
        var auto = PosMixed.Tender(30, "10", "", false)!;
        Assert.Equal(20, auto.Card);
        Assert.True(PosMixed.CanConfirm(30, auto));
        // With the typed card amount of 25, the split adds up to 10 + 25 = 35, which is 5 over the
        // due. An over split cannot be confirmed.
        var typed = PosMixed.Tender(30, "10", "25", true)!;
        Assert.Equal(5, Assert.IsType<PosMixedStatus.Over>(PosMixed.Status(30, typed)).Amount);
        Assert.False(PosMixed.CanConfirm(30, typed));
        Assert.Null(PosMixed.Tender(30, "ten", "", false));
    }

    [Fact]
    public void Line_notes_moves_and_discounts_keep_their_rules()
    {
        string[] presets = ["No ice", "Spicy"];
        // Parse separates the preset "Spicy" from free text, and Toggle adds "No ice". Compose
        // writes presets in preset order first, then the free text.
        var draft = LineNoteDraft.Parse("Spicy, extra lemon", presets).Toggle("No ice");
        Assert.Equal("No ice, Spicy, extra lemon", draft.Compose(presets));

        var sel = new MoveSelection();
        var whole = new MovableLine("1", "Tea", 2, true);
        var weighed = new MovableLine("2", "Cheese", 0.35, false);
        // Three steps on a whole line stop at its quantity of 2. The weighed line moves its full
        // 0.35 in one step.
        sel.Step(whole, 1); sel.Step(whole, 1); sel.Step(whole, 1); sel.Step(weighed, 1);
        Assert.Equal([2, 0.35], sel.Refs.Select(r => r.Quantity));
        Assert.False(sel.CanConfirm(new MoveLinesUi()));
        sel.Target = new MoveTarget.Table("t1", "T1");
        Assert.True(sel.CanConfirm(new MoveLinesUi()));

        // An amount of 15 on a check of 100 is 15%. That is above a 10% limit, so approval is
        // needed, and within a 20% limit, so it is not.
        var rule = PosCheckDiscount.Draft(PosCheckDiscountRule.Amount, "15", "", new Dictionary<string, string>())!;
        Assert.True(PosCheckDiscount.NeedsApproval(new RolePermissions { MaxDiscountPercent = 10 }, rule, 100));
        Assert.False(PosCheckDiscount.NeedsApproval(new RolePermissions { MaxDiscountPercent = 20 }, rule, 100));
        // A percent above 100 cannot be drafted.
        Assert.Null(PosCheckDiscount.Draft(PosCheckDiscountRule.Percent, "120", "", new Dictionary<string, string>()));
    }

    [Fact]
    public async Task A_manager_approves_from_the_app_and_the_stamp_reaches_the_pad()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var staff = new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token"));
        // A 20 ms poll interval keeps the wait for the server's answer short. The Approved event
        // completes the TaskCompletionSource the test awaits.
        var flow = new RemoteApprovalFlow(new RemoteApprovalApi(MoneyApi.Of(staff), (p, ct) => staff.GetAsync(p, ct)))
            { PollInterval = TimeSpan.FromMilliseconds(20) };
        var approved = new TaskCompletionSource<ReceiptApproval>();
        flow.Approved += a => approved.TrySetResult(a);
        flow.Start(new RemoteApprovalFlow.Ask("loc1", "discount", "−15%", null,
            _ => Task.FromResult(new RemoteApprovalContext("o1", 3, "orders", 20, 2, true, new RemoteApprovalScope(15)))));
        // The note is set before SendAsync, so it travels in the POST body asserted below.
        flow.SetNote("regular guest");

        await flow.SendAsync();
        var stamp = await approved.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("m1", "Mia"), (stamp.BySub, stamp.ByName));
        // Once the approval arrives, the flow returns to Idle and is no longer Ready.
        Assert.IsType<RemoteApprovalFlow.Phase.Idle>(flow.Current);
        Assert.False(flow.Ready);
        Assert.Contains(cloud.Calls, c => c.Call == "POST /approvals/remote" && c.Body.Contains("regular guest") && c.Body.Contains("\"unsaved\":true"));
        // 65 seconds left are shown as minutes:seconds.
        Assert.Equal("1:05", RemoteApprovalFlow.LeftLabel(DateTimeOffset.UnixEpoch.AddSeconds(65), DateTimeOffset.UnixEpoch));
    }
    [Fact]
    public async Task Location_settings_are_read_once_and_a_failed_read_keeps_the_defaults()
    {
        var reads = 0;
        var errors = new List<Exception>();
        // The reader counts calls and throws for any key containing "/bad/".
        var settings = new TakingLocationSettings(_ => Task.FromResult("own1"), (key, _) =>
        {
            reads++;
            return key.Contains("/bad/") ? throw new IOException("offline") : Task.FromResult("""
                {"voidPolicy":{"requireReason":true,"needsApproval":true},
                 "reasons":["Mistake",{"code":"late","names":{"ru":"Долго ждали","en":"Waited too long"}}],
                 "payOptions":{"rounding":{"step":0.1,"downOnly":true},"tenders":[{"id":"v","name":"Voucher"},{"id":"x"}]},
                 "fiscalFirst":true,"loyalty":{"enabled":true,"claimDays":3}}
                """);
        }, errors.Add, null);

        // Before warming, a location reads as VoidPolicy.None.
        Assert.Equal(VoidPolicy.None, settings.PolicyOf("loc1"));
        // Two concurrent warms and a later one still cause a single read.
        await Task.WhenAll(settings.WarmAsync("loc1", CancellationToken.None), settings.WarmAsync("loc1", CancellationToken.None));
        await settings.WarmAsync("loc1", CancellationToken.None);
        Assert.Equal(1, reads);
        // waste choice is absent from the JSON, so it reads as false.
        Assert.Equal(new VoidPolicy(true, false, true), settings.PolicyOf("loc1"));
        // A plain string reason keeps its text. An object reason gives its name for the asked
        // language.
        Assert.Equal(["Mistake", "Долго ждали"], settings.ReasonsOf("loc1").Select(r => r.NameIn("ru")));
        var pay = settings.PayOptionsOf("loc1");
        // The tender with no name is dropped, leaving only "Voucher".
        Assert.Equal((0.1, true, "Voucher"), (pay.Rounding!.Step, pay.Rounding.DownOnly, Assert.Single(pay.Tenders).Name));
        Assert.True(settings.FiscalFirstActive("loc1", "ru"));
        Assert.False(settings.FiscalFirstActive("loc1", "GE"));
        Assert.Equal(3, settings.LoyaltyOf("loc1").Days);

        // A failed read goes to the error callback. The location stays unloaded and keeps the
        // defaults, such as loyalty Off.
        await settings.WarmAsync("bad", CancellationToken.None);
        Assert.False(settings.IsLoaded("bad"));
        Assert.IsType<IOException>(Assert.Single(errors));
        Assert.Equal(TakingLoyaltySettings.Off, settings.LoyaltyOf("bad"));
    }
}
