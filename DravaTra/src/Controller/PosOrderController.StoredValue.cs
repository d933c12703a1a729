using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Money.Membership;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── guest tabs ──

    /// <summary>The location's tab ledger (what guests owe and repaid), as the money API keeps it.</summary>
    public async Task<IReadOnlyList<DebtRecord>> LoadDebtLedgerAsync(string locationId, CancellationToken ct)
    {
        var reply = await CallAsync("debts/list", new JsonObject { ["locationId"] = locationId }, ct).ConfigureAwait(false);
        return DebtRecordsOf(reply);
    }

    /// <summary>The account's guest directory (names by phone); empty when the register has none.</summary>
    public async Task<IReadOnlyList<DirectoryGuest>> LoadGuestDirectoryAsync(CancellationToken ct) =>
        _services.Guests is { } guests ? await guests.LoadAsync(ct).ConfigureAwait(false) : [];

    /// <summary>
    /// A guest repays their tab: the repayment is booked on the ledger (once per <paramref name="opId"/>) and its
    /// receipt recorded on the shift. Returns the ledger after it (null when the server sent none) and the shift.
    /// </summary>
    public async Task<StoredValueSale> RepayDebtAsync(string locationId, string shiftId, DebtGuest guest, double amount, string method, string opId,
        string lineName, IReadOnlyList<DebtRecord>? ledger, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct)
    {
        if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount));
        var owed = ledger is null ? (double?)null : Debts.BalanceOf(ledger, guest.Phone);
        if (owed is { } o && amount > o + 0.005) throw new InvalidOperationException("repayment over the tab");
        var reply = await CallAsync("debts/repay", new JsonObject
        {
            ["locationId"] = locationId, ["shiftId"] = shiftId, ["phone"] = Debts.NormalizePhone(guest.Phone), ["name"] = guest.Name,
            ["amount"] = Math.Round(amount, 2), ["method"] = method, ["opId"] = opId, ["terminal"] = terminal?.DeepClone(),
            ["audit"] = AuditJson(audit), ["staff"] = ActorJson(),
        }, ct).ConfigureAwait(false);
        var receipt = await MoneyReceiptAsync(locationId, shiftId, opId + "_rc", "debt_repay", lineName, amount, method, audit, terminal, null, ct)
            .ConfigureAwait(false);
        return new StoredValueSale(await ShiftAfterAsync(locationId, receipt ?? reply, ct).ConfigureAwait(false),
            reply["records"] is JsonArray ? DebtRecordsOf(reply) : null);
    }

    private static IReadOnlyList<DebtRecord> DebtRecordsOf(JsonObject reply) =>
        [.. (reply["records"] as JsonArray ?? []).OfType<JsonObject>().Where(o => Str(o["phone"]) is not null)
            .Select(o => new DebtRecord(Str(o["phone"])!, Num(o["amount"]) ?? 0, Str(o["at"]) ?? "")
            { Name = Str(o["name"]), OrderId = Str(o["orderId"]), LocationId = Str(o["locationId"]) })];

    // ── gift cards ──

    /// <summary>
    /// Sells a new gift card for <paramref name="amount"/> (once per <paramref name="saleKey"/>; a repeat gives the same
    /// card), e-mailed when an address is given, and records the sale's receipt on the shift.
    /// </summary>
    public async Task<(GiftCardIssue Gift, StoredValueSale Sale)> SellGiftCardAsync(string locationId, string shiftId, double amount, string method,
        string? email, string locale, string saleKey, string lineName, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct)
    {
        var reply = await CallAsync("giftcards/sell", new JsonObject
        {
            ["locationId"] = locationId, ["shiftId"] = shiftId, ["amount"] = Math.Round(amount, 2), ["method"] = method,
            ["email"] = string.IsNullOrWhiteSpace(email) ? null : email.Trim(), ["locale"] = locale, ["opId"] = saleKey,
            ["terminal"] = terminal?.DeepClone(), ["staff"] = ActorJson(),
        }, ct).ConfigureAwait(false);
        var gift = new GiftCardIssue(Str(reply["code"]), Str(reply["last4"]), ViewBool(reply["emailed"]));
        var receipt = await MoneyReceiptAsync(locationId, shiftId, saleKey + "_rc", "giftcard", lineName, amount, method, audit, terminal, null, ct)
            .ConfigureAwait(false);
        return (gift, new StoredValueSale(await ShiftAfterAsync(locationId, receipt, ct).ConfigureAwait(false)));
    }

    /// <summary>How a code opens for loading before any money moves: a live card, a card to activate, or blocked.</summary>
    public async Task<GiftCardLoadMode> GiftCardLoadLookupAsync(string? locationId, string code, CancellationToken ct)
    {
        JsonObject reply;
        try
        {
            reply = await CallAsync("giftcards/load-lookup", new JsonObject { ["locationId"] = locationId, ["code"] = PosGiftCardLoad.Normalize(code) }, ct)
                .ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500)
        {
            return new GiftCardLoadMode.Blocked(e.ErrorCode ?? "invalid");
        }
        return Str(reply["mode"]) switch
        {
            "load" => new GiftCardLoadMode.Load(Str(reply["last4"]) ?? (code.Length >= 4 ? code[^4..] : code), (long)(Num(reply["balanceMinor"]) ?? 0)),
            "activate" => new GiftCardLoadMode.Activate(Flag(reply["inPool"])),
            var other => new GiftCardLoadMode.Blocked(Str(reply["reason"]) ?? other ?? "invalid"),
        };
    }

    /// <summary>
    /// Loads or activates a gift card (<paramref name="kind"/> <c>load</c> or <c>activate</c>) once per
    /// <paramref name="opKey"/>: a repeat answers duplicate with the card as it stands. A refusal throws
    /// <see cref="GiftCardLoadException"/> with the server's code.
    /// </summary>
    public async Task<GiftCardLoaded> GiftCardLoadAsync(string locationId, string shiftId, string kind, string code, double amount, string? appId,
        string method, string opKey, JsonObject? terminal, CancellationToken ct)
    {
        JsonObject reply;
        try
        {
            reply = await CallAsync("giftcards/" + (kind == "activate" ? "activate" : "load"), new JsonObject
            {
                ["locationId"] = locationId, ["shiftId"] = shiftId, ["code"] = PosGiftCardLoad.Normalize(code), ["amount"] = Math.Round(amount, 2),
                ["method"] = method, ["opId"] = opKey, ["appId"] = appId, ["terminal"] = terminal?.DeepClone(), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500)
        {
            throw new GiftCardLoadException(e.ErrorCode ?? "refused", e.Message, e);
        }
        return new GiftCardLoaded(Str(reply["last4"]) ?? (code.Length >= 4 ? code[^4..] : code), (long)(Num(reply["balanceMinor"]) ?? 0),
            Str(reply["currency"]) ?? Taking.Value.Currency, Flag(reply["duplicate"]));
    }

    /// <summary>The store credit of a guest (by phone) at the location; null when the server has none for them.</summary>
    public async Task<CustomerCredit?> LoadCustomerCreditAsync(string locationId, string phone, CancellationToken ct)
    {
        var reply = await CallAsync("credit/balance", new JsonObject { ["locationId"] = locationId, ["phone"] = phone }, ct).ConfigureAwait(false);
        return Num(reply["balance"]) is { } balance ? new CustomerCredit(balance, Str(reply["computedAt"])) : null;
    }

    // ── memberships ──

    /// <summary>The membership plans on sale at the location.</summary>
    public async Task<IReadOnlyList<MembershipPlan>> LoadMembershipPlansAsync(string locationId, CancellationToken ct)
    {
        var reply = await Api.PostAsync("memberships/plans", new JsonObject { ["locationId"] = locationId }, ct).ConfigureAwait(false);
        return [.. ((reply?["plans"] ?? reply) as JsonArray ?? []).OfType<JsonObject>().Where(p => Str(p["id"]) is not null)
            .Select(p => new MembershipPlan(Str(p["id"])!, Str(p["name"]) ?? "", (long)(Num(p["priceMinor"]) ?? 0),
                DravaTra.Catalog.ViewJson.Int(p["visits"]), DravaTra.Catalog.ViewJson.Int(p["days"])))];
    }

    /// <summary>Issues the membership of a draft (once per <paramref name="key"/>: a repeat gives the same membership).</summary>
    public async Task<IssuedMembership> IssueMembershipAsync(string locationId, MembershipSaleDraft draft, string key, CancellationToken ct)
    {
        var reply = await CallAsync("memberships/issue", new JsonObject
        {
            ["locationId"] = locationId, ["planId"] = draft.PlanId, ["priceMinor"] = draft.PriceMinor, ["planPriceMinor"] = draft.PlanPriceMinor,
            ["customerName"] = draft.CustomerName, ["phone"] = draft.Phone, ["opId"] = key, ["staff"] = ActorJson(),
        }, ct).ConfigureAwait(false);
        var code = Str(reply["code"]) ?? throw new InvalidOperationException("membership issue: no code");
        return new IssuedMembership(code, Str(reply["last4"]) ?? (code.Length > 4 ? code[^4..] : code), Str(reply["expiresAt"]));
    }

    /// <summary>Records the receipt of a membership sold (cash, card or split as the draft's tender says) on the shift.</summary>
    public async Task<StoredValueSale> RecordMembershipSaleAsync(string locationId, string shiftId, MembershipSaleDraft draft, IssuedMembership issued,
        string lineName, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct)
    {
        var amount = Garvora.Orders.Bill.BillMoney.FromMinor(draft.PriceMinor, Taking.Value.Currency);
        var cash = Garvora.Orders.Bill.BillMoney.FromMinor(draft.Tender.CashMinor, Taking.Value.Currency);
        var receipt = await MoneyReceiptAsync(locationId, shiftId, "mb_" + issued.Code, "membership", lineName, amount,
            draft.Tender.Kind == "split" ? "mixed" : draft.Tender.Kind, audit, terminal, null, ct,
            new JsonObject
            {
                ["membership"] = new JsonObject { ["code"] = issued.Code, ["planId"] = draft.PlanId, ["expiresAt"] = issued.ExpiresAt },
                ["split"] = draft.Tender.Kind == "split"
                    ? new JsonArray(new JsonObject { ["method"] = "cash", ["amount"] = cash }, new JsonObject { ["method"] = "card", ["amount"] = Math.Round(amount - cash, 2) })
                    : null,
            }).ConfigureAwait(false);
        return new StoredValueSale(await ShiftAfterAsync(locationId, receipt, ct).ConfigureAwait(false));
    }

    // ── money receipts ──

    /// <summary>
    /// Records the one-line receipt of money taken outside an order (a card sold, a tab repaid, a deposit, a fee) as a
    /// sale kept until the registry has it. Returns the registry's reply; null while it is queued.
    /// </summary>
    private Task<JsonObject?> MoneyReceiptAsync(string locationId, string? shiftId, string opId, string kind, string lineName, double amount,
        string method, ReceiptAudit? audit, JsonObject? terminal, string? orderId, CancellationToken ct, JsonObject? extra = null)
    {
        amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        var request = new JsonObject
        {
            ["opId"] = opId, ["kind"] = kind, ["locationId"] = locationId, ["shiftId"] = shiftId, ["orderId"] = orderId,
            ["items"] = new JsonArray(new JsonObject { ["itemId"] = kind, ["name"] = lineName, ["quantity"] = 1, ["unitPrice"] = amount, ["lineTotal"] = amount }),
            ["subtotal"] = amount, ["total"] = amount, ["currency"] = Taking.Value.Currency, ["payMethod"] = method,
            ["terminal"] = terminal?.DeepClone(), ["audit"] = AuditJson(audit), ["cashier"] = ActorJson(), ["stationId"] = _services.StationId,
        };
        foreach (var (k, v) in extra ?? []) request[k] = v?.DeepClone();
        return RecordSaleAsync(opId, orderId, locationId, request, ct);
    }

    /// <summary>The shift after money came in: the one the reply carries, else a fresh read, else the kept one.</summary>
    private async Task<CashShiftRecord?> ShiftAfterAsync(string locationId, JsonObject? reply, CancellationToken ct)
    {
        if (reply?["shift"] is JsonObject s && ShiftWire.Shift(s) is { } shift)
        {
            KeepShift(locationId, shift);
            return shift;
        }
        try { return await CurrentShiftAsync(locationId, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { return KeptShift(locationId); }
    }

    private static bool? ViewBool(JsonNode? n) => DravaTra.Catalog.ViewJson.Bool(n);
}

/// <summary>What money taken outside an order leaves: the shift after it and, for a tab repayment, the tab ledger.</summary>
public sealed record StoredValueSale(CashShiftRecord? Shift, IReadOnlyList<DebtRecord>? Ledger = null);

/// <summary>A gift card just sold: its code (when shown), its last four, and whether it was e-mailed.</summary>
public sealed record GiftCardIssue(string? Code, string? Last4, bool? Emailed);

/// <summary>A gift card loaded or activated: its last four, the balance after, the currency, and whether the load was a repeat.</summary>
public sealed record GiftCardLoaded(string Last4, long BalanceMinor, string Currency, bool Duplicate);
