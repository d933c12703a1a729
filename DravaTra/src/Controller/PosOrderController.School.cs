using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Service.School;
using Garvora.Orders.Data;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>What the location's fiscal register can print for school money (sales; refunds); nothing when it has none.</summary>
    public async Task<SchoolFiscalCaps> SchoolFiscalCapsAsync(string locationId, CancellationToken ct)
    {
        if (_services.Fiscal is not { } fiscal) return new SchoolFiscalCaps(false, false);
        var status = await fiscal.StatusAsync(locationId, ct).ConfigureAwait(false) as JsonObject;
        if (status is null || PosFiscalChannel.NoRegister(Str(status["error"]))) return new SchoolFiscalCaps(false, false);
        return new SchoolFiscalCaps(true, DravaTra.Catalog.ViewJson.Bool(status["refunds"]) ?? true);
    }

    /// <summary>What a school payment or refund runs with: the client, the location, the shift, the family, the fiscal caps and where the shift goes after.</summary>
    public SchoolRunDeps SchoolRunDeps(PosSchoolClient client, string locationId, string shiftId, string accountId, SchoolFiscalCaps caps,
        Action<CashShiftRecord?> applyShift) => new(client, locationId, shiftId, accountId, caps, applyShift);

    /// <summary>
    /// Books a school payment (once per <paramref name="opId"/>), prints its receipt where the register can, and puts the
    /// cash part in the drawer. A refusal comes back with the server's code.
    /// </summary>
    public async Task<SchoolRun> SchoolPayAsync(SchoolRunDeps deps, SchoolPosDraft draft, string opId, string line, ReceiptAudit? audit, JsonObject? terminal,
        CancellationToken ct)
    {
        var split = PosSchoolPay.Split(draft.Tender, draft.AmountMinor);
        var cashMinor = draft.Tender.Kind == "cash" ? draft.AmountMinor : split?.CashMinor ?? 0;
        JsonObject reply;
        try
        {
            reply = await CallAsync("school/pay", new JsonObject
            {
                ["locationId"] = deps.LocationId, ["shiftId"] = deps.ShiftId, ["accountId"] = deps.AccountId, ["invoiceId"] = draft.Invoice?.Id,
                ["amountMinor"] = draft.AmountMinor, ["tender"] = draft.Tender.Kind, ["cashMinor"] = cashMinor, ["opId"] = opId, ["line"] = line,
                ["terminal"] = terminal?.DeepClone(), ["audit"] = AuditJson(audit), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return SchoolRun.Failed(e.ErrorCode ?? "refused"); }
        if (Str(reply["error"]) is { Length: > 0 } error) return SchoolRun.Failed(error);
        var fiscal = deps.Caps.Fiscal && _services.Fiscal is { } channel
            ? await channel.SaleAsync(deps.LocationId, new JsonObject
            {
                ["type"] = "sale", ["opId"] = opId, ["line"] = line, ["amount"] = PosSchoolPay.Major(draft.AmountMinor), ["method"] = draft.Tender.Kind,
                ["cash"] = PosSchoolPay.Major(cashMinor),
            }, ct).ConfigureAwait(false)
            : new FiscalOutcome(false, true, null);
        var movementFailed = await SchoolCashAsync(deps, CashMovementType.PayIn, cashMinor, line, opId, ct).ConfigureAwait(false);
        return new SchoolRun(true, null, fiscal, Flag(reply["queued"]), movementFailed, SchoolReceiptOf(reply));
    }

    /// <summary>
    /// Refunds a school payment (once per <paramref name="opId"/>): the server books it against the payment, the register
    /// prints the refund where it can, and cash leaves the drawer. Over what is left, the refund comes back refused.
    /// </summary>
    public async Task<SchoolRun> SchoolRefundAsync(SchoolRunDeps deps, SchoolPosRefundDraft draft, string opId, string line, string reason, ReceiptAudit? audit,
        CancellationToken ct)
    {
        JsonObject reply;
        try
        {
            reply = await CallAsync("school/refund", new JsonObject
            {
                ["locationId"] = deps.LocationId, ["shiftId"] = deps.ShiftId, ["accountId"] = deps.AccountId, ["entryId"] = draft.Payment.EntryId,
                ["paymentOpId"] = draft.Payment.OrderId, ["amountMinor"] = draft.AmountMinor, ["method"] = draft.Method, ["opId"] = opId, ["line"] = line,
                ["reason"] = reason, ["audit"] = AuditJson(audit), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return SchoolRun.Failed(e.ErrorCode ?? "refused"); }
        if (Str(reply["error"]) is { Length: > 0 } error) return SchoolRun.Failed(error, (long?)Num(reply["refundableMinor"]));
        FiscalOutcome? fiscal = null;
        if (deps.Caps.Refunds && _services.Fiscal is { } channel)
            fiscal = await channel.SaleAsync(deps.LocationId, new JsonObject
            {
                ["type"] = "refund", ["kind"] = "refund", ["opId"] = opId, ["line"] = line, ["amount"] = PosSchoolPay.Major(draft.AmountMinor), ["method"] = draft.Method,
            }, ct).ConfigureAwait(false);
        var movementFailed = draft.Method == "cash" && await SchoolCashAsync(deps, CashMovementType.PayOut, draft.AmountMinor, reason, opId, ct).ConfigureAwait(false);
        var receipt = SchoolReceiptOf(reply);
        return new SchoolRun(true, null, fiscal, Flag(reply["queued"]), movementFailed, receipt)
        {
            FiscalUnsupported = deps.Caps.Fiscal && !deps.Caps.Refunds,
            RegistryMissing = receipt is null && !Flag(reply["queued"]),
        };
    }

    /// <summary>Moves the cash part in or out of the drawer; true when the movement failed.</summary>
    private async Task<bool> SchoolCashAsync(SchoolRunDeps deps, CashMovementType type, long minor, string reason, string opId, CancellationToken ct)
    {
        if (minor <= 0) return false;
        try
        {
            deps.ApplyShift(await AddShiftMovementAsync(deps.LocationId, deps.ShiftId, type, PosSchoolPay.Major(minor), reason, opId + "_mv", ct).ConfigureAwait(false));
            return false;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "school cash");
            return true;
        }
    }

    private static SchoolReceiptRef? SchoolReceiptOf(JsonObject reply) =>
        reply["receipt"] is JsonObject r && Str(r["id"]) is { } id ? new SchoolReceiptRef(id, DravaTra.Catalog.ViewJson.Int(r["number"])) : null;
}

/// <summary>What the location's fiscal register prints for school money: sales, and refunds.</summary>
public sealed record SchoolFiscalCaps(bool Fiscal, bool Refunds);

/// <summary>What a school payment or refund runs with.</summary>
public sealed record SchoolRunDeps(PosSchoolClient Client, string LocationId, string ShiftId, string AccountId, SchoolFiscalCaps Caps,
    Action<CashShiftRecord?> ApplyShift);

/// <summary>The school receipt the registry made.</summary>
public sealed record SchoolReceiptRef(string Id, int? Number);

/// <summary>
/// How a school payment or refund ended: booked (queued when the server took it for later), the fiscal print, whether the
/// cash movement failed; refused with the server's code (and, for a refund over what is left, what is left).
/// </summary>
public sealed record SchoolRun(bool Ok, string? Error, FiscalOutcome? Fiscal, bool Queued, bool MovementFailed, SchoolReceiptRef? Receipt)
{
    public long? RefundableMinor { get; init; }
    public bool FiscalUnsupported { get; init; }
    public bool RegistryMissing { get; init; }

    public static SchoolRun Failed(string error, long? refundable = null) => new(false, error, null, false, false, null) { RefundableMinor = refundable };
}
