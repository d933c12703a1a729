using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.StoreCredit;
using DravaTra.Sync;
using Garvora.Auth.Net;
using Garvora.Auth.Storage;
using Garvora.Core.Json;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Orders.Pay;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    private PosControllerTexts? _texts;

    /// <summary>The controller's texts (fiscal results, service lines).</summary>
    public PosControllerTexts Texts => _texts ??= new PosControllerTexts(Text);

    /// <summary>The flash line of a fiscal result: printed, not printed (no register), or failed with the register's reason.</summary>
    public string FiscalFlashMessage(FiscalOutcome fiscal) =>
        fiscal.Ok ? Texts.FiscalPrinted
        : fiscal.Skipped ? Texts.FiscalSkipped
        : Texts.FiscalFailed + (string.IsNullOrWhiteSpace(fiscal.Error) ? "" : ": " + fiscal.Error);

    // ── registry ──

    /// <summary>The location's receipts from its registry copy, newest first; none when the location has no registry yet.</summary>
    public async Task<IReadOnlyList<Receipt>> LoadReceiptsAsync(string locationId, CancellationToken ct)
    {
        if (_services.ReceiptsDb is not { } open) return [];
        using var db = await open(locationId, ct).ConfigureAwait(false);
        if (db is null) return [];
        var list = await Task.Run(() => ReceiptsClient.ParseReceipts(db, locationId), ct).ConfigureAwait(false);
        return [.. list.OrderByDescending(r => r.IssuedAt, StringComparer.Ordinal).ThenByDescending(r => r.Number)];
    }

    /// <summary>A snapshot of the location's receipts to page and search; disposing it releases the registry copy. Null without one.</summary>
    public async Task<ReceiptsHistory?> OpenReceiptsHistoryAsync(string locationId, CancellationToken ct)
    {
        if (_services.ReceiptsDb is not { } open) return null;
        var db = await open(locationId, ct).ConfigureAwait(false);
        if (db is null) return null;
        try
        {
            return new ReceiptsHistory(await Task.Run(() => ReceiptsClient.ParseReceipts(db, locationId), ct).ConfigureAwait(false), db.Dispose);
        }
        catch
        {
            db.Dispose();
            throw;
        }
    }

    /// <summary>The table a receipt names: the table's own name, else the name of the table with that code, else the code.</summary>
    public string? ReceiptTableLabel(string? tableName, string? tableCode) =>
        !string.IsNullOrWhiteSpace(tableName) ? tableName
        : tableCode is { Length: > 0 } code ? Taking.Value.AvailableTables.FirstOrDefault(t => t.Id == code)?.Name ?? code
        : null;

    /// <summary>
    /// Records a sale receipt made from an order file (an order paid elsewhere that has none yet). Recorded once per
    /// order: a repeat returns the receipt the registry already has. Queued offline, the receipt comes back pending.
    /// </summary>
    public async Task<Receipt> RecordBackfillReceiptAsync(RecordReceiptInput input, CancellationToken ct)
    {
        var opId = "bf_" + (input.OrderId ?? Uuid7.Generate(NowMs()));
        var request = new JsonObject
        {
            ["opId"] = opId, ["locationId"] = input.LocationId, ["orderId"] = input.OrderId, ["orderNumber"] = input.OrderNumber,
            ["tableLabel"] = input.TableLabel, ["items"] = ToJson(input.Items), ["subtotal"] = input.Subtotal, ["serviceFee"] = input.ServiceFee,
            ["tip"] = input.Tip, ["total"] = input.Total, ["currency"] = input.Currency, ["audit"] = AuditJson(input.Audit),
            ["payMethod"] = PayMethodWire(input.PayMethod), ["stationId"] = _services.StationId, ["backfill"] = true,
        };
        var reply = await RecordSaleAsync(opId, input.OrderId, input.LocationId, request, ct).ConfigureAwait(false);
        return ReceiptOf(reply) ?? new Receipt
        {
            Id = opId, LocationId = input.LocationId, OrderId = input.OrderId, OrderNumber = input.OrderNumber, TableLabel = input.TableLabel,
            Currency = input.Currency, Audit = input.Audit, IssuedAt = NowIso(), Cashier = Actor(), Pending = true,
            Items = [.. input.Items.Select((i, n) => new ReceiptItem(n, i.Name, i.Quantity, i.UnitPrice, i.LineTotal) { ItemId = i.ItemId, Options = i.Note })],
            Subtotal = input.Subtotal, ServiceFee = input.ServiceFee, Tip = input.Tip, Total = input.Total,
            Payments = [new ReceiptPayment(PayMethodWire(input.PayMethod), input.Total)],
        };
    }

    /// <summary>Appends an entry to an order's register log (and changes its fields by <paramref name="patch"/>); false when the server did not take it.</summary>
    public async Task<bool> AppendPosLogAsync(string folder, string orderId, JsonObject entry, JsonObject? patch, CancellationToken ct)
    {
        var logged = (JsonObject)entry.DeepClone();
        logged["at"] ??= NowIso();
        logged["staff"] ??= ActorJson();
        logged["stationId"] ??= _services.StationId;
        try
        {
            var reply = await Api.PostAsync("orders/pos-log", new JsonObject
            {
                ["folder"] = folder, ["orderId"] = orderId, ["entry"] = logged, ["patch"] = patch?.DeepClone(),
            }, ct).ConfigureAwait(false);
            return reply?["ok"] is not JsonValue ok || !ok.TryGetValue(out bool b) || b;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "order log");
            return false;
        }
    }

    // ── sales recorded through the journal ──

    /// <summary>A sale whose receipt was not recorded before the register stopped; the checkout reopens it.</summary>
    public PendingSale? PendingOfflineSale => _services.SaleSagas?.Pending()
        .Select(r => Str(r.Data["orderId"]) is { } id ? new PendingSale(id, Str(r.Data["locationId"]) ?? "") : null)
        .FirstOrDefault(p => p is not null);

    /// <summary>Sends again the receipts of sales a restart interrupted; returns how many reached the registry.</summary>
    public async Task<int> ResumeSalesAsync(CancellationToken ct)
    {
        if (_services.SaleSagas is not { } store) return 0;
        var sent = 0;
        foreach (var saga in store.Pending())
        {
            if (saga.Data["request"] is not JsonObject request) { store.Save(saga.Id, Garvora.Auth.Storage.SagaRecord.Done, saga.Data); continue; }
            var reply = await RecordSaleAsync(saga.Id, Str(saga.Data["orderId"]), Str(saga.Data["locationId"]) ?? "", request, ct).ConfigureAwait(false);
            if (store.Load(saga.Id) is null && reply is not null) sent++;
        }
        return sent;
    }

    /// <summary>
    /// Records a sale receipt: the request is written down first (a sale saga), then sent through the receipts journal
    /// (without one, straight to <c>receipts/record</c>). Delivered or queued in the journal, the saga closes; a failed
    /// send leaves it for <see cref="ResumeSalesAsync"/>. Returns the registry's reply; null while it is queued.
    /// </summary>
    private async Task<JsonObject?> RecordSaleAsync(string opId, string? orderId, string locationId, JsonObject request, CancellationToken ct)
    {
        var saga = new JsonObject { ["orderId"] = orderId, ["locationId"] = locationId, ["request"] = request.DeepClone() };
        _services.SaleSagas?.Save(opId, "registry", saga);
        var res = await ReceiptCommandAsync("receipt.record", opId, request, ct).ConfigureAwait(false);
        switch (res)
        {
            case JournalRpcResult.Refused r:
                _services.SaleSagas?.Save(opId, Garvora.Auth.Storage.SagaRecord.Done, saga);
                throw new InvalidOperationException("receipt refused: " + (r.Code ?? "unknown"));
            case JournalRpcResult.Delivered d:
                _services.SaleSagas?.Save(opId, Garvora.Auth.Storage.SagaRecord.Done, saga);
                return d.ReplyJson is { } json ? JsonNode.Parse(json) as JsonObject ?? [] : [];
            case JournalRpcResult.Queued:
                _services.SaleSagas?.Save(opId, Garvora.Auth.Storage.SagaRecord.Done, saga);
                return null;
            default:
                return null;
        }
    }

    /// <summary>
    /// A receipt command through the receipts journal; without a journal it goes straight to <c>receipts/{verb}</c>
    /// (a refusal comes back refused, a network failure uncertain).
    /// </summary>
    private async Task<JournalRpcResult> ReceiptCommandAsync(string type, string receiptId, JsonObject payload, CancellationToken ct)
    {
        if (_services.ReceiptsJournal?.Invoke() is { } journal)
        {
            var res = await journal.SendAsync(type, receiptId, payload, ct).ConfigureAwait(false);
            if (res is not JournalRpcResult.NoJournal) return res;
        }
        try
        {
            var reply = await Api.PostAsync("receipts/" + type["receipt.".Length..], payload, ct).ConfigureAwait(false);
            return new JournalRpcResult.Delivered(receiptId, reply?.ToJsonString());
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500)
        {
            return new JournalRpcResult.Refused(receiptId, e.ErrorCode, null);
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            Report(e, type);
            return new JournalRpcResult.Uncertain(receiptId);
        }
    }

    // ── refunds ──

    /// <summary>
    /// Refunds a sale receipt (the lines and quantities by index, or the whole receipt) as a saga kept on disk: the
    /// registry records the refund, cash goes back from the drawer's shift, the fiscal register prints it. A refund over
    /// what is left throws <see cref="RefundExceedsException"/>; a registry that does not answer leaves the refund
    /// unfinished and throws <see cref="RefundUncertainException"/>. A fiscal failure leaves it unfinished (incomplete).
    /// </summary>
    public async Task<RefundOutcome> RefundReceiptAsync(string locationId, string shiftId, string receiptId, IReadOnlyDictionary<int, double> qtyByIdx,
        bool full, string? reason, ReceiptPayMethod method, ReceiptAudit? audit, bool? restock, CancellationToken ct,
        Receipt? sale = null, bool partlyRefunded = false, StoreCreditRequest? credit = null)
    {
        var id = "rf_" + Uuid7.Generate(NowMs());
        var saga = new RefundSaga
        {
            Id = id, LocationId = locationId, Sale = sale, Method = method, CreatedAt = NowIso(),
            Amount = sale is null ? 0 : ReceiptsMath.RefundTotal(sale, qtyByIdx, full, partlyRefunded),
            Cash = method == ReceiptPayMethod.Cash ? RefundStep.Pending : RefundStep.NotForCash,
            Fiscal = _services.Fiscal is null ? RefundStep.NotApplicable : RefundStep.Pending,
        };
        var request = new JsonObject
        {
            ["opId"] = id, ["locationId"] = locationId, ["shiftId"] = shiftId, ["receiptId"] = receiptId, ["full"] = full,
            ["items"] = new JsonArray([.. qtyByIdx.Where(kv => kv.Value > 0).Select(kv => (JsonNode)new JsonObject { ["idx"] = kv.Key, ["qty"] = kv.Value })]),
            ["reason"] = reason, ["method"] = PayMethodWire(method), ["audit"] = AuditJson(audit), ["restock"] = restock,
            ["amount"] = saga.Amount, ["stationId"] = _services.StationId,
            ["storeCredit"] = credit is null ? null : new JsonObject
            {
                ["payMode"] = credit.PayMode, ["email"] = credit.Email, ["receiptNumber"] = credit.ReceiptNumber, ["locale"] = credit.Locale,
            },
        };
        SaveRefund(saga, request);
        return await RunRefundAsync(saga, request, ct).ConfigureAwait(false);
    }

    /// <summary>The location's refunds not finished yet, oldest first.</summary>
    public Task<IReadOnlyList<RefundSaga>> UnfinishedRefundsAsync(string locationId, CancellationToken ct) => Task.Run<IReadOnlyList<RefundSaga>>(() =>
        [.. (_services.RefundSagas?.Pending() ?? []).Select(r => FromJson<RefundSaga>(r.Data["saga"])).OfType<RefundSaga>()
            .Where(s => s.LocationId == locationId && !s.Finished)], ct);

    /// <summary>Finishes the location's refunds the registry already took (only the cash and fiscal phases are left).</summary>
    public async Task ResumeAcceptedRefundsAsync(string locationId, CancellationToken ct)
    {
        foreach (var saga in await UnfinishedRefundsAsync(locationId, ct).ConfigureAwait(false))
            if (saga.RegistryAccepted)
                try { await ResumeRefundAsync(saga.Id, true, ct).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { Report(e, "refund resume"); }
    }

    /// <summary>
    /// Continues an unfinished refund from the phase it stopped at (<paramref name="acceptedOnly"/>: only when the
    /// registry already took it). Null when the refund is gone.
    /// </summary>
    public async Task<RefundOutcome?> ResumeRefundAsync(string sagaId, bool acceptedOnly, CancellationToken ct)
    {
        if (_services.RefundSagas?.Load(sagaId) is not { } rec || FromJson<RefundSaga>(rec.Data["saga"]) is not { } saga) return null;
        if (acceptedOnly && !saga.RegistryAccepted) return null;
        return await RunRefundAsync(saga, rec.Data["request"] as JsonObject ?? [], ct).ConfigureAwait(false);
    }

    /// <summary>Drops an unfinished refund from the register (the registry keeps what it recorded); false when it cannot be written.</summary>
    public bool DiscardRefund(string sagaId)
    {
        if (_services.RefundSagas is not { } store) return false;
        try
        {
            store.Save(sagaId, Garvora.Auth.Storage.SagaRecord.Done, []);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Report(e, "refund discard");
            return false;
        }
    }

    private async Task<RefundOutcome> RunRefundAsync(RefundSaga saga, JsonObject request, CancellationToken ct)
    {
        if (saga.Registry != RefundStep.Done)
        {
            var res = await ReceiptCommandAsync("receipt.refund", saga.Id, request, ct).ConfigureAwait(false);
            switch (res)
            {
                case JournalRpcResult.Delivered d:
                    var reply = d.ReplyJson is { } json ? JsonNode.Parse(json) as JsonObject : null;
                    saga = saga with
                    {
                        Registry = RefundStep.Done,
                        Refund = ReceiptOf(reply) ?? RefundReceipt(saga, request),
                        Credit = reply?["credit"] is JsonObject c
                            ? new RefundCredit(Flag(c["issued"]), Str(c["code"]), Str(c["last4"]), Flag(c["emailed"])) : saga.Credit,
                    };
                    break;
                case JournalRpcResult.Refused r:
                    DiscardRefund(saga.Id);
                    if (r.Code is "refund_exceeds" or "exceeds" or "over_remaining") throw new RefundExceedsException("refund over what is left: " + saga.Id);
                    throw new InvalidOperationException("refund refused: " + (r.Code ?? "unknown"));
                case JournalRpcResult.NoJournal:
                    throw new InvalidOperationException(Words.Offline(_locale));
                default:
                    SaveRefund(saga with { Registry = RefundStep.Uncertain }, request);
                    throw new RefundUncertainException("the registry did not answer for refund " + saga.Id);
            }
            SaveRefund(saga, request);
        }
        if (saga.Cash is RefundStep.Pending or RefundStep.Uncertain or RefundStep.Unknown)
            saga = saga with { Cash = RefundStep.Done };
        FiscalOutcome? fiscal = null;
        if (saga.Fiscal is not (RefundStep.Done or RefundStep.Skipped or RefundStep.NotApplicable) && _services.Fiscal is { } channel)
        {
            try
            {
                fiscal = await channel.SaleAsync(saga.LocationId, new JsonObject
                {
                    ["type"] = "refund", ["kind"] = "refund", ["opId"] = saga.Id, ["method"] = Str(request["method"]), ["receipt"] = ToJson(saga.Refund),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                fiscal = new FiscalOutcome(false, false, e.Message);
            }
            saga = saga with { Fiscal = fiscal.Ok ? RefundStep.Done : fiscal.Skipped ? RefundStep.Skipped : RefundStep.Failed };
        }
        if (saga.Finished) _services.RefundSagas?.Save(saga.Id, Garvora.Auth.Storage.SagaRecord.Done, []);
        else SaveRefund(saga, request);
        return new RefundOutcome(saga.Refund ?? RefundReceipt(saga, request), saga, fiscal);
    }

    private void SaveRefund(RefundSaga saga, JsonObject request) =>
        _services.RefundSagas?.Save(saga.Id, saga.Registry.ToString().ToLowerInvariant(),
            new JsonObject { ["saga"] = ToJson(saga), ["request"] = request.DeepClone() });

    /// <summary>The refund receipt as the register knows it before the registry's copy: the sale's lines asked for, negative.</summary>
    private static Receipt RefundReceipt(RefundSaga saga, JsonObject request)
    {
        var wanted = (request["items"] as JsonArray ?? []).OfType<JsonObject>()
            .ToDictionary(o => ViewJsonInt(o["idx"]), o => Num(o["qty"]) ?? 0);
        var full = Flag(request["full"]);
        var items = (saga.Sale?.Items ?? []).Where(i => full || wanted.ContainsKey(i.Idx)).Select(i =>
        {
            var qty = full ? i.Qty : Math.Min(wanted[i.Idx], i.Qty);
            var total = i.Qty != 0 ? Math.Round(i.LineTotal / i.Qty * qty, 2, MidpointRounding.AwayFromZero) : 0;
            return i with { Qty = -qty, LineTotal = -total };
        }).ToList();
        return new Receipt
        {
            Id = saga.Id, Type = "refund", LocationId = saga.LocationId, ShiftId = Str(request["shiftId"]), OrderId = saga.Sale?.OrderId,
            OrderNumber = saga.Sale?.OrderNumber, Currency = saga.Sale?.Currency, IssuedAt = saga.CreatedAt, OriginalReceiptId = saga.Sale?.Id,
            Reason = Str(request["reason"]), Items = items, Total = -saga.Amount, Subtotal = -saga.Amount, Pending = true,
            Payments = [new ReceiptPayment(Str(request["method"]) ?? "cash", -saga.Amount)],
        };
    }

    private static int ViewJsonInt(JsonNode? n) => DravaTra.Catalog.ViewJson.Int(n) ?? -1;

    /// <summary>The receipt in a registry reply (<c>receipt</c>, or the reply itself); null when it carries none.</summary>
    private static Receipt? ReceiptOf(JsonObject? reply)
    {
        if ((reply?["receipt"] as JsonObject ?? reply) is not { } o || Str(o["id"]) is null) return null;
        try { return GarvoraJson.Deserialize<Receipt>(o.ToJsonString()); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    private static string PayMethodWire(ReceiptPayMethod m) => m switch
    {
        ReceiptPayMethod.Cash => "cash",
        ReceiptPayMethod.Card => "card",
        ReceiptPayMethod.Giftcard => "giftcard",
        ReceiptPayMethod.OnlineSettled => "online_settled",
        _ => "online",
    };
}

/// <summary>A sale a restart interrupted before its receipt was recorded: the order and its location.</summary>
public sealed record PendingSale(string OrderId, string LocationId);
