/*
 * Exercises the pure rule helpers behind several point-of-sale money features: comps, staff meals,
 * open amounts and price overrides, advances, layaways, membership sales, store credit, gift
 * receipts, tax-free forms and gift card loads. Each test builds plain records or JSON, calls
 * static checks and asserts on refusal codes, enum verdicts or computed totals. No network or
 * mutable state is shared between tests. Amounts appear both as doubles in major units and as long
 * minor units, and several parsers accept a comma decimal separator and space-grouped thousands.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Money.Comp;
using DravaTra.Money.FreePrice;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Money.GiftReceipt;
using DravaTra.Money.Layaway;
using DravaTra.Money.Membership;
using DravaTra.Money.StoreCredit;
using DravaTra.Money.TaxFree;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Money;

public sealed class FeaturesRulesTests
{
    /// <summary>
    /// Shared online context; the offline branch is tested with a default PosCommandContext
    /// instead, which the staff meal check treats as lacking network.
    /// </summary>
    private static readonly PosCommandContext Online = new() { Online = true };

    [Fact]
    public void Comp_takes_an_eligible_line_and_a_sent_one_waits_for_the_new_lines()
    {
        var sent = new TicketLine { LineId = "s1", Name = "Soup", Quantity = 2, ItemPrice = 5 };
        var fresh = new TicketLine { LineId = "n1", Name = "Tea", Quantity = 1, ItemPrice = 3 };
        // Soup sits in both SentLines and SavedLines while tea is only in Lines, so tea is the
        // single unsent line; the open order gives the order-level checks a target.
        var ui = new TakingUi { Lines = [fresh], SentLines = [sent], SavedLines = [sent], TargetOrder = new OrderSummary { OrderId = "o1", Status = "open" } };
        // Comping the already sent line is refused with Unsent while a new line is pending, the
        // fresh line gets null (allowed), and no selected line gives NoLine.
        Assert.Equal(PosCompCommands.Why.Unsent, PosCompCommands.WhyOff("compItem", PosCompCommands.WithFacts(Online, ui, sent)));
        Assert.Null(PosCompCommands.WhyOff("compItem", PosCompCommands.WithFacts(Online, ui, fresh)));
        Assert.Equal(PosCompCommands.Why.NoLine, PosCompCommands.WhyOff("compItem", PosCompCommands.WithFacts(Online, ui, null)));
        // The with-copy swaps in an order whose payment status is paid, which blocks the
        // whole-order staff meal command.
        var paid = ui with { TargetOrder = new OrderSummary { OrderId = "o1", PaymentStatus = "paid" } };
        Assert.Equal(PosCompCommands.Why.Paid, PosCompCommands.WhyOff("staffMealOrder", PosCompCommands.WithFacts(Online, paid, null)));
        // Offline context and no new lines: the expected reason is NeedsNetwork.
        Assert.Equal(PosCompCommands.Why.NeedsNetwork, PosCompCommands.WhyOff("staffMealOrder", PosCompCommands.WithFacts(new PosCommandContext(), ui with { Lines = [] }, null)));

        // Rule trims the reason text and maps it back to its code through the dictionary, so the
        // padded label yields reasonCode reasonBirthday.
        var rule = PosLineComp.Rule(" Birthday ", new Dictionary<string, string> { ["reasonBirthday"] = "Birthday" });
        var comped = sent with { LineDiscount = rule };
        // A comp rule zeroes the line total (2 × 5 becomes 0) and the mark is the free tag
        // followed by the reason label.
        Assert.Equal((true, "🆓 Birthday", 0d, "reasonBirthday"), (PosLineComp.IsComped(comped), PosLineComp.Mark(comped), comped.LineTotal, (string?)rule["reasonCode"]));
        // A percent discount is marked with a typographic minus sign and its value: 10 becomes
        // −10%.
        Assert.Equal("−10%", PosLineComp.Mark(sent with { LineDiscount = new JsonObject { ["type"] = "percent", ["value"] = 10 } }));
        // Approval is required when the role's cap is below a full discount: a cap of 10 needs it,
        // a cap of 100 does not.
        Assert.True(PosLineComp.NeedsApproval(new RolePermissions { MaxDiscountPercent = 10 }));
        Assert.False(PosLineComp.NeedsApproval(new RolePermissions { MaxDiscountPercent = 100 }));
        Assert.Equal("reason.empty", PosLineComp.Validate("  "));
    }

    [Fact]
    public void Staff_meal_counts_the_day_against_the_norm()
    {
        // All entries share the current time so they fall in the same day.
        var now = DateTimeOffset.Now;
        StaffMealEntry[] day = [new("o1", "staff", "u1", 12, now), new("o2", "staff", "u1", 8, now), new("o3", "guest", null, 25, now)];
        // Usage counts only staff entries for the given staff id: o1 and o2 give count 2 and
        // amount 12 + 8 = 20, while the guest entry is left out.
        var usage = PosStaffMeal.Usage(day, "u1");
        // The amount norm is read from text with a comma decimal, so 25,5 becomes 25.5.
        var policy = PosStaffMeal.ParseNorm("2", "25,5");
        Assert.Equal((2, 20d, 2, 25.5), (usage.Count, usage.Amount, policy.PerDayCount, policy.PerDayAmount));
        // A new meal of 6 makes three meals against a norm of 2 and 20 + 6 = 26 against 25.5, so
        // both breaches are reported, count first.
        Assert.Equal(["count", "amount"], PosStaffMeal.Breaches(policy, usage, 6));
        // With a norm of 3 and 30 the same usage fits: 3 ≤ 3 and 26 ≤ 30.
        Assert.Empty(PosStaffMeal.Breaches(new StaffMealPolicy(3, 30), usage, 6));
        // A guest meal with only a note needs approval; the staff meal with these flags does not.
        Assert.True(PosStaffMeal.NeedsApproval(new StaffMealDraft("guest", null, null, "client"), false, null));
        Assert.False(PosStaffMeal.NeedsApproval(new StaffMealDraft("staff", "u1", "Ann", "lunch", true), true, null));
        // A staff meal without a staff id is NoStaff; a guest meal with a whitespace note is
        // NoNote.
        Assert.Equal(StaffMealProblem.NoStaff, PosStaffMeal.Problem(new StaffMealDraft("staff", null, null, "lunch")));
        Assert.Equal(StaffMealProblem.NoNote, PosStaffMeal.Problem(new StaffMealDraft("guest", null, null, "  ")));
        // The summary covers all three entries, 12 + 8 + 25 = 45; entries without a staff id fall
        // under the given guest label, staff are named by the callback, and the guest group is
        // expected first.
        var summary = PosStaffMeal.DaySummary(day, "Guests", sub => "Ann");
        Assert.Equal((3, 45d, "Guests", "Ann"), (summary.Count, summary.Amount, summary.ByStaff[0].Name, summary.ByStaff[1].Name));
    }

    [Fact]
    public void Open_amount_and_price_change_follow_settings_rights_and_pin()
    {
        // Both features are on, an open amount is capped at 100 and only the listed reasons are
        // accepted.
        var s = new PosFreePriceSettings { OpenAmount = true, PriceOverride = true, MaxAmount = 100, Reasons = ["no_card", "other"] };
        var cashier = new FreePriceOperator("u1", false, true);
        var input = new OpenAmountInput("l1", 30, 2, "Bag", "no_card", null);
        // This cashier cannot enter an open amount alone, so the check fails but asks for a
        // manager PIN rather than refusing.
        Assert.True(PosFreePrice.CheckOpenAmount(input, s, cashier, "loc1") is { Ok: false, NeedsPin: true });
        var approved = PosFreePrice.CheckOpenAmount(input with { Approver = new FreePriceApprover("m1", true) }, s, cashier, "loc1");
        // With an approver the check passes and the risk event carries the line amount 30 × 2 = 60
        // and the location.
        Assert.Equal((true, 60d, "loc1"), (approved.Ok, approved.RiskEvents[0].Amount, approved.LocationId));
        // Quantity 4 gives 30 × 4 = 120, above the cap of 100.
        Assert.Equal("amount.limit", PosFreePrice.CheckOpenAmount(input with { Qty = 4 }, s, cashier, "loc1").Refusal);
        Assert.Equal("reason.required", PosFreePrice.CheckOpenAmount(input with { Reason = null }, s, cashier, "loc1").Refusal);
        Assert.Equal("feature.off", PosFreePrice.CheckOpenAmount(input, s with { OpenAmount = false }, cashier, "loc1").Refusal);

        var line = new PriceLineState("l2", "Cake", 10, 10, 1);
        // 8,00 parses to 8; lowering 10 to 8 is a drop of (10 − 8) / 10 = 20 percent, rounded to
        // six places to absorb floating error.
        var down = PosFreePrice.CheckPriceOverride(line, new PriceOverrideInput("l2", PosFreePrice.ParseMoney("8,00"), false, "other", null), s, cashier);
        Assert.Equal((true, "down", 20d), (down.Ok, down.Direction, Math.Round(down.Percent, 6)));
        Assert.Equal("line.locked", PosFreePrice.CheckPriceOverride(line with { Locked = true }, new PriceOverrideInput("l2", 8, false, "other", null), s, cashier).Refusal);
        Assert.Equal("price.same", PosFreePrice.CheckPriceOverride(line, new PriceOverrideInput("l2", 9, true, null, null), s, cashier).Refusal);
        var t = PosFreePriceTexts.En;
        // With the price override feature switched on in the context but no line selected, the
        // hint asks the cashier to pick a line.
        Assert.Equal(t.PickLine, PosFreePriceCommands.Hint("linePriceOverride", Online.With("freePrice.priceOverride", true), t, null));
    }

    [Fact]
    public void Advance_is_checked_before_and_after_the_server_quote()
    {
        // Each case flips one flag from the passing set (false, true, true, true), so the first
        // argument maps to Unsent, the second to NoOrder, the third to Offline and the fourth to
        // Shift.
        Assert.Equal(AdvanceBlock.Offline, PosAdvances.PreBlock(false, true, false, true));
        Assert.Equal(AdvanceBlock.Unsent, PosAdvances.PreBlock(true, true, true, true));
        Assert.Equal(AdvanceBlock.NoOrder, PosAdvances.PreBlock(false, false, true, true));
        Assert.Equal(AdvanceBlock.Shift, PosAdvances.PreBlock(false, true, true, false));
        Assert.Equal(AdvanceBlock.None, PosAdvances.PreBlock(false, true, true, true));
        // Space-grouped thousands and a comma decimal parse to 1234.5.
        var amount = PosAdvances.ParseAmount("1 234,50");
        // An amount equal to the server's quoted maximum passes; one cent more is TooMuch, and
        // unparsable text is Invalid.
        Assert.Equal((1234.5, AdvanceAmountCheck.Ok), (amount, PosAdvances.Check(amount, 1234.5)));
        Assert.Equal(AdvanceAmountCheck.TooMuch, PosAdvances.Check(1234.51, 1234.5));
        Assert.Equal(AdvanceAmountCheck.Invalid, PosAdvances.Check(PosAdvances.ParseAmount("x"), 10));
        // Visibility depends on the country code: ru shows the feature, DE does not.
        Assert.True(PosAdvances.Visible("ru") && !PosAdvances.Visible("DE"));
    }

    [Fact]
    public void Layaway_needs_a_tenth_down_and_a_deadline_within_ninety_days()
    {
        // A fixed today keeps the date checks deterministic; the deadline used below is 30 days
        // later.
        const string today = "2025-03-10";
        // Deposit 1000 on a total of 10000 is exactly a tenth and passes; 999 is too low and the
        // whole total is too high.
        Assert.Equal(LayawayError.None, PosLayaways.ValidateDraft("Ann", "2025-04-09", 1000, 10000, today));
        Assert.Equal(LayawayError.DepositTooLow, PosLayaways.ValidateDraft("Ann", "2025-04-09", 999, 10000, today));
        Assert.Equal(LayawayError.DepositTooHigh, PosLayaways.ValidateDraft("Ann", "2025-04-09", 10000, 10000, today));
        // A deadline equal to today is UntilPast, so it must lie strictly after today; 91 days out
        // is UntilTooFar.
        Assert.Equal(LayawayError.UntilPast, PosLayaways.ValidateDraft("Ann", today, 5000, 10000, today));
        Assert.Equal(LayawayError.UntilTooFar, PosLayaways.ValidateUntil(PosLayaways.AddDays(today, 91), today));
        Assert.Equal(LayawayError.NameMissing, PosLayaways.ValidateDraft(" ", "2025-04-09", 5000, 10000, today));
        Assert.Equal(LayawayError.AmountTooHigh, PosLayaways.ValidatePayment(500, new LayawayMoney(10000, 9600).RemainingMinor));
        // A deadline two days before today gives an overdue text and the overdue flag.
        Assert.Equal(("2 d overdue", true), PosLayaways.DueText(PosLayawayTexts.En, "2025-03-08", today));
        // 1 234,5 becomes 123450 minor units, i.e. 1234.5 × 100.
        Assert.Equal(123450L, PosLayaways.ParseMinor("1 234,5"));
        // The order without a layaway deadline drops out of the active list, and the rest sort by
        // nearest deadline, so c comes before a.
        var open = new[] { """{"orderId":"a","layawayUntil":"2025-04-01"}""", """{"orderId":"b"}""", """{"orderId":"c","layawayUntil":"2025-03-20"}""" }
            .Select(j => GarvoraJson.Deserialize<OrderSummary>(j)!);
        Assert.Equal(["c", "a"], PosLayaways.ActiveList(open).Select(r => r.Order.OrderId));
    }

    [Fact]
    public void Membership_tender_covers_the_price_and_the_discount_is_against_the_plan()
    {
        // A split with 2000 in cash on a price of 5000 leaves 3000 for the second part; card alone
        // pays all 5000 there.
        Assert.Equal(new PosMembershipSale.Pay(2000, 3000), PosMembershipSale.Split(MembershipSaleTender.Split(2000), 5000));
        Assert.Equal(new PosMembershipSale.Pay(0, 5000), PosMembershipSale.Split(MembershipSaleTender.Card, 5000));
        // A split whose cash part already covers the whole price gives null, as does any tender on
        // a zero price.
        Assert.Null(PosMembershipSale.Split(MembershipSaleTender.Split(5000), 5000));
        Assert.Null(PosMembershipSale.Split(MembershipSaleTender.Cash, 0));
        // A sale at 4000 against a plan of 5000 is (5000 − 4000) / 5000 = 20 percent; a price
        // above the plan gives 0, not a negative value.
        Assert.Equal((20d, 0d), (PosMembershipSale.DiscountPercent(5000, 4000), PosMembershipSale.DiscountPercent(5000, 6000)));
        // A domestic number with a leading 8 and punctuation is rewritten to E.164 with +7.
        Assert.Equal("+79001112233", PosMembershipSale.PhoneE164("8 (900) 111-22-33"));
        // A blank name together with a too short phone fails the guest check.
        Assert.False(PosMembershipSale.GuestOk(" ", PosMembershipSale.PhoneE164("12")));
        var draft = new MembershipSaleDraft("p1", "Gym", 4990, 5000, " Ann", null, MembershipSaleTender.Cash);
        // The fingerprint ignores case and surrounding spaces of the customer name, so the padded
        // capitalised name and its lowercase form match.
        Assert.Equal(PosMembershipSale.Fingerprint(draft), PosMembershipSale.Fingerprint(draft with { CustomerName = "ann" }));
        Assert.Equal(4990L, PosMembershipSale.ParseMinor("49,90"));
    }

    [Fact]
    public void Store_credit_is_for_a_money_paid_sale_online()
    {
        var sale = new Receipt { Id = "r1", Type = "sale", Payments = [new ReceiptPayment("cash", 10), new ReceiptPayment("card", 5)] };
        // Null means allowed; the first flag false gives Off, the second false Offline and the
        // third true Exchange.
        Assert.Null(PosStoreCredit.Block(true, true, false, sale));
        Assert.Equal(StoreCreditBlock.Off, PosStoreCredit.Block(false, true, false, sale));
        Assert.Equal(StoreCreditBlock.Exchange, PosStoreCredit.Block(true, true, true, sale));
        Assert.Equal(StoreCreditBlock.Offline, PosStoreCredit.Block(true, false, false, sale));
        // A sale paid only by gift card gets Origin, and a refund receipt gets NotSale.
        Assert.Equal(StoreCreditBlock.Origin, PosStoreCredit.Block(true, true, false, sale with { Payments = [new ReceiptPayment("giftcard", 15)] }));
        Assert.Equal(StoreCreditBlock.NotSale, PosStoreCredit.Block(true, true, false, sale with { Type = "refund" }));
        // Cash plus card on one receipt is reported as mixed.
        Assert.Equal("mixed", PosStoreCredit.PayMode(sale));
        // An empty email is accepted, while an address whose domain lacks a dot is rejected.
        Assert.True(PosStoreCredit.EmailOk("") && PosStoreCredit.EmailOk("ann@example.com") && !PosStoreCredit.EmailOk("ann@example"));
        // {who} is filled with a word chosen by language and business kind, and the other
        // placeholders come from the given pairs.
        Assert.Equal("customer gets 5", PosStoreCredit.FillWho("{who} gets {amount}", "en", "retail", [("amount", "5")]));
    }

    [Fact]
    public void Gift_receipt_gives_what_is_left_and_its_code_finds_the_sale()
    {
        var sale = new Receipt
        {
            Id = "r-42", Type = "sale", Number = 42, IssuedAt = "2025-03-01T10:00:00Z",
            Items = [new ReceiptItem(0, "Scarf", 2, 15, 30) { Options = "red" }, new ReceiptItem(1, "Hat", 1, 20, 20)],
        };
        // Quantities are keyed by item index; a zero quantity drops the hat, leaving one scarf
        // line with quantity 1.
        var lines = PosGiftReceipt.Lines(sale, new Dictionary<int, double> { [0] = 1, [1] = 0 });
        Assert.Equal(("Scarf", 1d), (Assert.Single(lines).Name, lines[0].Qty));
        // Without a quantity map every line is taken whole, and Pick clamps a requested 5 to the 2
        // sold.
        Assert.Equal(2d, PosGiftReceipt.Pick(PosGiftReceipt.Lines(sale, null), new Dictionary<int, double> { [0] = 5 })[0].Qty);
        var code = PosGiftReceipt.Code(sale)!;
        // Matching trims and ignores case, and the code fails against a receipt with another id,
        // so it is bound to the receipt id.
        Assert.True(PosGiftReceipt.Matches(sale, " " + code.ToLowerInvariant()));
        Assert.False(PosGiftReceipt.Matches(sale with { Id = "r-43" }, code));
        Assert.Null(PosGiftReceipt.Parse("GR42"));
        // The exchange deadline is the issue day plus 14 days in the given time zone; 400 days is
        // out of range and gives null.
        Assert.Equal(new DateOnly(2025, 3, 15), PosGiftReceipt.ExchangeUntil(sale.IssuedAt, PosGiftReceipt.DaysOf("14"), TimeZoneInfo.Utc));
        Assert.Null(PosGiftReceipt.DaysOf("400"));
        // Prefs survive a round trip through their JSON form.
        var prefs = PosGiftReceipt.PrefsOf(PosGiftReceipt.PrefsJson(new GiftReceiptPrefs(GiftReceiptKind.Exchange, 30)));
        Assert.Equal((GiftReceiptKind.Exchange, 30), (prefs.Kind, prefs.ExchangeDays));
        var labels = new GiftReceiptPrintLabels("GIFT", "EXCHANGE", "Receipt", "Date", "Until", "Code", "No prices", "Hint");
        var doc = PosGiftReceipt.Document(new GiftReceiptPrintData(GiftReceiptKind.Exchange, "Shop", sale, lines, 14, labels, null, 42), null)!;
        // The exchange document prints the gift code as a barcode and an Until row.
        Assert.Contains(doc.Lines, l => l is { Type: "barcode" } && l.Code == code);
        Assert.Contains(doc.Lines, l => l.Left == "Until");
        var plan = PosGiftReceipt.Plan(sale, new Dictionary<int, double>(), null, [1], [0]);
        Assert.Equal((1, 30d), (plan.Lines.Count, plan.Amounts[0]));
    }

    [Fact]
    public void Tax_free_counts_goods_with_vat_against_the_country_minimum()
    {
        var sale = new TaxFreeReceipt
        {
            Id = "s1", Number = 7, Currency = "RUB",
            Items = [new(0, "Coat", 1, 12000m, 20, 2000m), new(1, "Wine", 1, 3000m, 20, null, "excise"), new(2, "Fitting", 1, 500m, 20, null, "service"), new(3, "Gloves", 1, 1200m, 20)],
        };
        // The refund returns the gloves against the sale, which should exclude them from the
        // tax-free basis.
        var refund = new TaxFreeReceipt { Id = "r1", Type = "refund", OriginalReceiptId = "s1", Items = [new(3, "Gloves", 1, 1200m)] };
        var on = TaxFreeSettings.Default with { Enabled = true };
        var check = PosTaxFree.Check(sale, [sale, refund], on, "RU");
        // Wine is excluded as excise, the fitting as a service and the gloves as refunded, so only
        // the coat counts: goods 12000 and its given VAT 2000, not approximate.
        Assert.Equal(("excise", "service", "refunded"), (check.Lines[1].Excluded, check.Lines[2].Excluded, check.Lines[3].Excluded));
        Assert.Equal((true, 12000m, 2000m, false), (check.Ok, check.GoodsTotal, check.VatTotal, check.Approx));
        // Without a VAT figure, 9000 at 20 percent included gives 9000 × 20 / 120 = 1500, flagged
        // approximate, and the sale is below the default minimum.
        var small = PosTaxFree.Check(sale with { Items = [new(0, "Coat", 1, 9000m, 20)] }, [], on, "RU");
        Assert.Equal(("below_min", 1500m, true), (small.Block, small.VatTotal, small.Approx));
        // Lowering the minimum to 5000 lets the same 9000 sale pass.
        Assert.True(PosTaxFree.Check(sale with { Items = [new(0, "Coat", 1, 9000m, 20)] }, [], on with { MinTotal = 5000m }, "RU").Ok);
        Assert.Equal("pending", PosTaxFree.Check(sale with { Pending = true }, [], on, "RU").Block);
        // A Cyrillic name fails with nameLatin and a KZ passport with eaeu.
        var errors = PosTaxFree.Validate(new TaxFreeTourist("Иван", "12 3456789", "KZ", "KZ"), "document", "RU");
        Assert.Equal(("nameLatin", "eaeu"), (errors["name"], errors["passportCountry"]));
        Assert.Empty(PosTaxFree.Validate(new TaxFreeTourist("Ivan Petrov", "N1234567", "US", "US"), "document", "RU"));
        // The form kind is document by default and operator once an operator is set.
        Assert.Equal(("document", "operator"), (PosTaxFree.KindOf(on, "RU"), PosTaxFree.KindOf(on with { Operator = "planet" }, "RU")));
        Assert.True(PosTaxFree.FormNumberOk("GB-123456") && !PosTaxFree.FormNumberOk("12"));
    }

    [Fact]
    public void Gift_card_load_stays_within_its_limits()
    {
        // 100000.00 is the top load and equals 10_000_000 minor units; a cent more, anything under
        // 1.00 and three decimals are rejected.
        Assert.True(GiftCardLoadRule.TryAmount("100000.00", out var max) && max == 10_000_000);
        Assert.False(GiftCardLoadRule.TryAmount("100000,01", out _));
        Assert.False(GiftCardLoadRule.TryAmount("0.99", out _));
        Assert.False(GiftCardLoadRule.TryAmount("5.555", out _));
        // The identity is uppercased with dashes and spaces removed, and the last four digits are
        // kept for display; any other character gives null.
        Assert.Equal(("AB123456", "3456"), GiftCardLoadRule.TryIdentity("ab-12 34 56"));
        Assert.Null(GiftCardLoadRule.TryIdentity("ab#1"));
        var t = PosGiftCardLoadTexts.En;
        // A network-prefixed code gives the retry text, the true flag gives the offline text
        // whatever the code, and expired gives the blocked text.
        Assert.Equal((t.ErrNetworkRetryText, t.ErrOffline, t.BlockedExpired), (PosGiftCardLoad.ErrorText(t, "network:timeout", false),
            PosGiftCardLoad.ErrorText(t, "limit", true), PosGiftCardLoad.ErrorText(t, "expired", false)));
        Assert.Equal("•••• 3456", PosGiftCardLoad.Mask("AB123456"));
    }
}
