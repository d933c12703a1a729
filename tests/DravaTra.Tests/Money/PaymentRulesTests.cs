/*
 * Checks small payment rules: equal bill splits in minor units, a phone-keyed tab ledger with
 * limits and guest search, pay link checks and expiry, PIN pad entries and stored value amounts.
 * All helpers are static or plain records, so each assertion stands alone.
 */
using DravaTra.Money;
using DravaTra.Money.PayLink;

namespace DravaTra.Tests.Money;

public sealed class PaymentRulesTests
{
    [Fact]
    public void Equal_split_gives_the_last_part_the_remainder()
    {
        // 1000 in three parts gives a first share of 1000 / 3 = 333, which does not cover the
        // bill.
        var first = EqualSplit.Compute(1000, parts: 3, alreadyPaid: 0, currency: "eur");
        Assert.Equal((3, 1, 333L, false), (first.Parts, first.Index, first.ShareMinor, first.Covers));
        // With two parts paid, 1000 − 333 − 333 = 334 is left and the last part takes all of it;
        // the currency code is case-insensitive here.
        var last = EqualSplit.Compute(1000 - 333 - 333, parts: 3, alreadyPaid: 2, currency: "EUR");
        Assert.Equal((3, 334L, true), (last.Index, last.ShareMinor, last.Covers));
        // 45 parts on 100 minor units is reduced to 30.
        Assert.Equal(30, EqualSplit.Compute(100, 45, 0, "EUR").Parts);
        // A given default of 4 is used, otherwise 2.
        Assert.Equal(4, EqualSplit.DefaultParts(0, 4));
        Assert.Equal(2, EqualSplit.DefaultParts(0, null));
    }

    [Fact]
    public void Tab_balances_limit_and_guest_search()
    {
        // Phones are normalised, so the first two records are one guest.
        var ledger = new[]
        {
            new DebtRecord("8 (900) 111-22-33", 40, "2024-05-01") { Name = "Ann" },
            new DebtRecord("+79001112233", -15, "2024-05-02"),
            new DebtRecord("+79004445566", 5, "2024-05-03"),
        };
        // The same guest's balance is 40 − 15 = 25.
        Assert.Equal(25, Debts.BalanceOf(ledger, "79001112233"));
        var balances = Debts.Balances(ledger);
        Assert.Equal(("79001112233", "Ann", 25d), (balances[0].Phone, balances[0].Name, balances[0].Balance));
        // A directory search for bob matches by name regardless of case and picks up that guest's
        // balance of 5.
        var merged = Debts.DirectoryMatches([new DirectoryGuest("79004445566", "Bob"), new DirectoryGuest("79007778899", "Cy")], balances, "bob");
        Assert.Equal(("Bob", 5d), (Assert.Single(merged).Name, merged[0].Balance));
        // 25 + 75 = 100 is allowed and 100.01 is over, so the limit 10000 is read as minor units.
        Assert.True(Debts.LimitExceeded(25, 75.01, 10000));
        Assert.False(Debts.LimitExceeded(25, 75, 10000));
        Assert.Equal(DebtLimitGate.Approvable, Debts.Gate(true, true));
        Assert.False(Debts.PhoneValid("12345"));
    }

    [Fact]
    public void Pay_link_checks_contact_locally_and_expires_by_time()
    {
        // Offline is refused first; an email without @ fails the contact check, while a spaced
        // phone for sms passes.
        Assert.Equal("offline", PosPayLink.LocalRefusal(false, "qr", null));
        Assert.Equal("contact", PosPayLink.LocalRefusal(true, "email", "nobody"));
        Assert.Null(PosPayLink.LocalRefusal(true, "sms", "+7 900 111 22 33"));
        var link = new PayLinkView("https://pay/1", "active", "2024-05-10T12:00:00Z", "qr");
        // A link counts as expired from its expiry instant onward.
        Assert.Equal("active", link.EffectiveState(DateTimeOffset.Parse("2024-05-10T11:59:00Z")));
        Assert.Equal("expired", link.EffectiveState(DateTimeOffset.Parse("2024-05-10T12:00:00Z")));
        // Settings limited to GE hide the feature for ru.
        Assert.False(PosPayLink.Visible(new PayLinkSettings(true, ["GE"]), "ru"));
    }

    [Fact]
    public void Pin_pad_tells_pins_from_badges()
    {
        // Four digits are a PIN, letters make a badge, and three digits are rejected.
        Assert.Equal(new PinPadEntry(PinPadEntryKind.Pin, "1234"), StaffBadge.Classify("1234"));
        Assert.Equal(PinPadEntryKind.Badge, StaffBadge.Classify("ab12")!.Kind);
        Assert.Null(StaffBadge.Classify("123"));
        // Input is cut to six characters and stops at the first non-digit.
        Assert.Equal("123456", StaffBadge.InputValue("1234567"));
        Assert.Equal("12", StaffBadge.InputValue("12-3"));
        Assert.Equal("receipt_reprint", ApprovalKinds.Wire(ApprovalKind.ReceiptReprint));
    }

    [Fact]
    public void Stored_value_amounts_round_trip_in_minor_units()
    {
        // 12,5 with two decimals is 1250 minor units, three decimals are rejected, and 1250
        // formats back as 12.50.
        Assert.Equal(1250, StoredValueRefund.ParseAmount("12,5", 2));
        Assert.Null(StoredValueRefund.ParseAmount("1.234", 2));
        Assert.Equal("12.50", StoredValueRefund.FormatMinor(1250, 2));
        // An item id with the membership prefix marks the receipt as a membership refund.
        Assert.IsType<StoredValueKind.Membership>(StoredValueRefund.KindOf(new Receipt
        { Items = [new ReceiptItem(0, "Gym", 1, 50, 50) { ItemId = "membership:gold" }] }));
    }
}
