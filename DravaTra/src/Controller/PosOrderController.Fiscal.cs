using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.FiscalFirst;
using DravaTra.Money.PaymentAdjust;
using DravaTra.Money.TaxFree;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── fiscal-first: the receipt printed before the money ──

    /// <summary>
    /// The fiscal-first payments the orders feed shows still waiting for their money (an order with a printed
    /// <c>fiscalFirst</c> receipt and not paid), at the location or everywhere.
    /// </summary>
    public IReadOnlyList<FiscalFirstPending> FiscalFirstAwaiting(string? locationId) =>
        _services.Orders is not { } feed ? []
        : [.. feed.Orders.Where(o => (locationId is null || o.LocationId == locationId) && !OmniPaid(o))
            .Select(FiscalFirstOf).OfType<FiscalFirstPending>()];

    /// <summary>The ids of the orders whose fiscal-first payment waits (the bill list marks them).</summary>
    public IReadOnlySet<string> FiscalFirstAwaitingIds(string? locationId) =>
        FiscalFirstAwaiting(locationId).Select(p => p.OrderId).ToHashSet(StringComparer.Ordinal);

    /// <summary>The order's waiting fiscal-first payment; null when none.</summary>
    public FiscalFirstPending? FiscalFirstAwaitingOf(string locationId, string orderId) =>
        FiscalFirstAwaiting(locationId).FirstOrDefault(p => p.OrderId == orderId);

    /// <summary>The bill list's badge of a waiting fiscal-first payment ("🧾 amount · method"); null when none waits.</summary>
    public string? FiscalFirstBadge(string locationId, string orderId)
    {
        if (FiscalFirstAwaitingOf(locationId, orderId) is not { } p) return null;
        var t = PosFiscalFirstTexts.ForLocale(_locale);
        return "🧾 " + BillMoney.Format(p.Amount, CurrencyAt(locationId)) + " · " + (p.Method == "card" ? t.MethodCard : t.MethodCash);
    }

    /// <summary>
    /// Why an entry to the payment is refused under fiscal-first: the order's printed receipt still waits for its money
    /// (only opening the check goes on), or the mode is on and the ticket has lines the printed receipt would miss.
    /// Null when the entry goes on.
    /// </summary>
    public string? FiscalFirstEntryRefusal(PrecheckEntry entry, string locationId, string orderId, bool fiscalFirstOn)
    {
        var t = PosFiscalFirstTexts.ForLocale(_locale);
        if (FiscalFirstAwaitingOf(locationId, orderId) is not null) return entry == PrecheckEntry.CheckOpen ? null : t.BarTitle;
        if (fiscalFirstOn && Taking.Value.TargetOrder?.OrderId == orderId && Taking.Value.UnsentCount > 0) return Words.SendLinesFirst(_locale);
        return null;
    }

    /// <summary>The question before taking a waiting fiscal-first payment by the other method ("Take {amount} by {method}").</summary>
    public string FiscalFirstOtherAsk(FiscalFirstPending pending, string otherMethod)
    {
        var t = PosFiscalFirstTexts.ForLocale(_locale);
        return PosFiscalFirstTexts.Fill(t.BarDesc, ("amount", BillMoney.Format(pending.Amount, CurrencyAt(pending.LocationId))),
            ("method", otherMethod == "card" ? t.MethodCard : t.MethodCash));
    }

    private static FiscalFirstPending? FiscalFirstOf(OrderSummary o)
    {
        if (o.UnknownFields?.TryGetValue("fiscalFirst", out var ff) != true || ff.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
        var node = JsonNode.Parse(ff.GetRawText()) as JsonObject;
        if (node is null || Flag(node["settled"])) return null;
        return new FiscalFirstPending(o.OrderId, o.LocationId, Num(node["amount"]) ?? o.TotalAmount, Str(node["method"]) ?? "cash", Str(node["fiscalNo"]));
    }

    private static bool OmniPaid(OrderSummary o) => o.PaymentStatus is "paid" or "completed" or "refunded";

    /// <summary>The currency at a location: the ticket's there, else the one its orders carry, else the ticket's.</summary>
    private string CurrencyAt(string locationId) =>
        Taking.Value.Location?.Id == locationId && Taking.Value.Currency.Length > 0 ? Taking.Value.Currency
        : _services.Orders?.Orders.Where(o => o.LocationId == locationId).Select(QrPayCurrency).FirstOrDefault(c => c.Length > 0) ?? Taking.Value.Currency;

    // ── payment changes after the sale ──

    private const string AdjustDebtsName = "payment-adjust/debts";

    /// <summary>The payment changes with fiscal documents still to finish, at the location or everywhere.</summary>
    public IReadOnlyList<PaymentAdjustDebt> PaymentAdjustDebts(string? locationId) =>
        [.. AdjustDebts().Where(d => locationId is null || d.LocationId == locationId).OrderBy(d => d.CreatedAt, StringComparer.Ordinal)];

    /// <summary>Keeps a payment change before (and while) it runs, so an interrupted one resumes; false when it could not be kept.</summary>
    public bool SavePaymentAdjustDebt(PaymentAdjustDebt debt)
    {
        if (_services.Copy is null) return false;
        lock (_gate)
        {
            var all = AdjustDebts().Where(d => d.OpId != debt.OpId).Append(debt).ToList();
            return KeepStrict(AdjustDebtsName, ToJson(all));
        }
    }

    /// <summary>Drops a finished (or abandoned) payment change.</summary>
    public void RemovePaymentAdjustDebt(string opId)
    {
        lock (_gate) KeepStrict(AdjustDebtsName, ToJson(AdjustDebts().Where(d => d.OpId != opId).ToList()));
    }

    /// <summary>Who changes the payment and whether they may without a PIN.</summary>
    public AdjustOperator PaymentAdjustOperatorOf(RolePermissions? permissions, string? sub) => new(permissions?.CanAdjustPayment ?? false, sub);

    /// <summary>The order as the server keeps it now (its payments), for a payment change; an order that cannot be read throws.</summary>
    public Task<JsonObject> PaymentAdjustOrderAsync(string locationId, string? orderId, CancellationToken ct) =>
        CallAsync("orders/get", new JsonObject { ["orderId"] = orderId ?? throw new ArgumentNullException(nameof(orderId)), ["locationId"] = locationId }, ct);

    /// <summary>Books a payment change on the order; false when the server did not take it.</summary>
    public async Task<bool> PaymentAdjustSendAsync(string locationId, string orderId, JsonObject op, CancellationToken ct)
    {
        try
        {
            var reply = await CallAsync("orders/payment-adjust", new JsonObject
            {
                ["locationId"] = locationId, ["orderId"] = orderId, ["op"] = op.DeepClone(), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
            return Str(reply["error"]) is null;
        }
        catch (StaffApiException e) { Report(e, "payment adjust"); return false; }
    }

    /// <summary>Mirrors a payment change into the receipts registry (through its journal); false when it was refused.</summary>
    public async Task<bool> PaymentAdjustMirrorAsync(JsonObject body, CancellationToken ct)
    {
        var id = Str(body["opId"]) ?? Uuid7.Generate(NowMs());
        return await ReceiptCommandAsync("receipt.adjust", id, body, ct).ConfigureAwait(false)
            is JournalRpcResult.Delivered or JournalRpcResult.Queued;
    }

    private IReadOnlyList<PaymentAdjustDebt> AdjustDebts() =>
        Kept(AdjustDebtsName) is { } k && FromJson<List<PaymentAdjustDebt>>(k.Value) is { } list ? list : [];

    /// <summary>Keeps a value in the local copy and says whether it was written.</summary>
    private bool KeepStrict(string name, JsonNode? value)
    {
        if (_services.Copy is not { } copy || value is null) return false;
        try
        {
            copy.Write("pos/" + name, value.ToJsonString(), NowMs());
            return true;
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or UnauthorizedAccessException or Microsoft.Data.Sqlite.SqliteException)
        {
            Report(e, "local copy");
            return false;
        }
    }

    // ── tax free ──

    /// <summary>The tax-free service of the money API (forms issued and voided for receipts).</summary>
    public PosTaxFreeClient TaxFreeClient => new(Api);

    /// <summary>The location's receipts as tax free sees them (with the forms already issued).</summary>
    public Task<IReadOnlyList<TaxFreeReceipt>> TaxFreeReceiptsAsync(string locationId, CancellationToken ct) => TaxFreeClient.ReceiptsAsync(locationId, ct);
}
