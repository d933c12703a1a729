using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Hotel;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.FreePrice;
using DravaTra.Money.GiftReceipt;
using DravaTra.Money.NetworkReturn;
using DravaTra.Service.Appointments;
using DravaTra.Sync;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;
using Garvora.Orders.Taking;
using Garvora.Sync;
using Garvora.UI.Input;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── menu data ──

    private readonly Dictionary<string, MenuPeriodOverride> _menuPeriods = new(StringComparer.Ordinal);
    private (IReadOnlyDictionary<string, JsonObject> Source, InventoryIndex Index)? _inventory;
    private PosPermissionsConfig? _permissionsConfig;

    /// <summary>A menu period was set by hand (or, null, the schedule is back): the location's menu is read again for its prices.</summary>
    public void ApplyMenuPeriod(string locationId, MenuPeriodOverride? active)
    {
        lock (_gate)
        {
            if (active is null) _menuPeriods.Remove(locationId);
            else _menuPeriods[locationId] = active;
        }
        if (Taking.Value.Location?.Id == locationId) _ = LoadMenuAsync(locationId);
    }

    /// <summary>Ends a hand-set menu period whose time is up (its menu is read again); the screen calls it on its clock.</summary>
    public void RefreshPriceDate()
    {
        var now = DateTimeOffset.UtcNow;
        List<string> ended;
        lock (_gate)
        {
            ended = [.. _menuPeriods.Where(p => DateTimeOffset.TryParse(p.Value.Until, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var until) && until <= now)
                .Select(p => p.Key)];
            foreach (var loc in ended) _menuPeriods.Remove(loc);
        }
        foreach (var loc in ended.Where(l => Taking.Value.Location?.Id == l)) _ = LoadMenuAsync(loc);
    }

    /// <summary>Puts an item just created for a scanned code into the loaded menu (its category, else the uncategorized one); the code keys it in.</summary>
    public void ApplyCreatedItem(BarcodeNewItem item, string code, string? categoryId)
    {
        var created = new CdnMenuItem { Id = item.Id, Name = item.Name, Price = item.Price, ItemType = item.ItemType, PosCode = code.Trim(), Status = "active" };
        var cat = categoryId ?? UncategorizedCategoryId;
        Update(t =>
        {
            if (t.Categories.SelectMany(c => c.Items).Any(i => i.Id == item.Id)) return t;
            var cats = t.Categories.ToList();
            var i = cats.FindIndex(c => c.Id == cat);
            if (i < 0) cats.Add(new CdnCategory { Id = cat, Name = cat == UncategorizedCategoryId ? "—" : cat, Items = [created] });
            else cats[i] = new CdnCategory { Id = cats[i].Id, Name = cats[i].Name, ParentId = cats[i].ParentId, Items = [.. cats[i].Items, created] };
            return t with { Categories = cats };
        });
    }

    /// <summary>The stock index of the account's catalogue (item → its SKU, and its variants' SKUs); the same instance until the catalogue changes.</summary>
    public async Task<InventoryIndex> CatalogIndexAsync(CancellationToken ct = default)
    {
        var products = _services.Products is { } p ? await p.PeekAsync(ct).ConfigureAwait(false) ?? await p.FetchAsync(ct).ConfigureAwait(false) : null;
        products ??= new Dictionary<string, JsonObject>();
        lock (_gate)
        {
            if (_inventory is { } kept && ReferenceEquals(kept.Source, products)) return kept.Index;
            var byItem = new Dictionary<string, string>(StringComparer.Ordinal);
            var skus = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
            foreach (var (id, o) in products)
            {
                var itemId = Str(o["itemId"]) ?? id;
                if (Str(o["sku"]) is { } sku) byItem.TryAdd(itemId, sku);
                var variantSkus = (o["variants"] as JsonArray ?? []).OfType<JsonObject>().Select(v => Str(v["sku"])).OfType<string>().ToList();
                if (variantSkus.Count > 0) skus[itemId] = variantSkus;
            }
            var index = new InventoryIndex(byItem, skus);
            _inventory = (products, index);
            return index;
        }
    }

    /// <summary>The catalogue's codes a refund without a receipt finds items by: barcodes and SKUs → the item id.</summary>
    public async Task<IReadOnlyDictionary<string, string>> RefundInventoryIndexAsync(CancellationToken ct)
    {
        var products = _services.Products is { } p ? await p.PeekAsync(ct).ConfigureAwait(false) ?? await p.FetchAsync(ct).ConfigureAwait(false) : null;
        var codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (id, o) in products ?? new Dictionary<string, JsonObject>())
        {
            var itemId = Str(o["itemId"]) ?? id;
            foreach (var code in (o["barcodes"] as JsonArray ?? []).Select(Str).Append(Str(o["barcode"])).Append(Str(o["sku"])).OfType<string>())
                codes.TryAdd(code, itemId);
        }
        return codes;
    }

    /// <summary>Reads the location's menu, the catalogue, the view settings and the orders again; false when the menu could not be had.</summary>
    public async Task<bool> RefreshDataAsync(CancellationToken ct)
    {
        if (Taking.Value.Location?.Id is not { } loc) return false;
        var ok = true;
        try
        {
            if (_services.Products is { } products) await products.FetchAsync(ct).ConfigureAwait(false);
            ItemCardsRev.Update(r => r + 1);
            if (_services.ViewSettings is { } views && await views.FetchAsync(loc, ct).ConfigureAwait(false) is { } view) ApplyLiveViewSettings(loc, view);
            if (_services.Orders is { } orders) await orders.RefreshAsync().ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "refresh"); ok = false; }
        await LoadMenuAsync(loc).ConfigureAwait(false);
        return ok && !Taking.Value.MenuLoadFailed;
    }

    /// <summary>The permissions of a role as the account sets them (read once, then kept).</summary>
    public RolePermissions MyRolePermissions(string? roleId)
    {
        if (_permissionsConfig is null && _services.Permissions is { } load)
            _ = Task.Run(async () =>
            {
                try { _permissionsConfig = await load(_life.Token).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { Report(e, "permissions"); }
            });
        return PosPermissions.Of(roleId, _permissionsConfig);
    }

    // ── the ticket's extras ──

    /// <summary>Adds a reserved item (its variant and quantity) to the ticket; false when the menu no longer has it or it could not be added.</summary>
    public Task<bool> AddReservedLineAsync(string itemId, string? variantId, double qty, CancellationToken ct)
    {
        if (MenuItem(itemId) is not { } item || qty <= 0) return Task.FromResult(false);
        var variants = new Dictionary<string, string>();
        if (variantId is not null && item.VariantGroups.FirstOrDefault(g => g.Variants.Any(v => v.Id == variantId)) is { } group)
            variants[group.Id] = variantId;
        return Task.FromResult(AddLine(item, variants, [], qty, false, null, true, null) is not null);
    }

    /// <summary>Sets the guest's allergies on the ticket (on an order that exists, the server first). Returns the failure text, null when set.</summary>
    public async Task<string?> SetGuestAllergyAsync(GuestAllergy? allergy, CancellationToken ct)
    {
        if (Taking.Value.TargetOrder is { } order)
        {
            if (!Online) return Words.Offline(_locale);
            try
            {
                await CallAsync("orders/allergy", new JsonObject
                {
                    ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["allergy"] = ToJson(allergy),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Report(e, "guest allergy");
                return Words.SendFailed(_locale, e.Message);
            }
            Update(t => t with { GuestAllergy = allergy, SentGuestAllergy = allergy });
            return null;
        }
        Update(t => t with { GuestAllergy = allergy });
        return null;
    }

    /// <summary>Online orders at the location waiting for someone (not accepted, or held by an off-duty person), and whether a colleague holds them.</summary>
    public (int Blocked, bool HeldByColleague) OnlineOrdersBadge(string? locationId)
    {
        if (_services.Orders is not { } feed) return (0, false);
        var me = Actor().Sub;
        var waiting = feed.Orders.Where(o => (locationId is null || o.LocationId == locationId) && OmniOrders.IsOnline(o)
            && OmniOrders.CanHandOver(o) && o.Status is "new" or "pending" or "accepted").ToList();
        var held = waiting.Any(o => Field(o, "assignedTo") is { Length: > 0 } who && who != me);
        return (waiting.Count, held);
    }

    /// <summary>Sends a parked pre-order to the kitchen (<paramref name="onArrival"/>: the guests of its booking arrived).</summary>
    public void ReleasePreorder(bool onArrival)
    {
        if (Taking.Value is not { TargetOrder: { } order, PreorderCanRelease: true }) return;
        _ = ReleaseAsync(order.OrderId, order.LocationId, null, onArrival);
    }

    /// <summary>The guests of a booking arrived: its pre-order (the bill tied to the booking) goes to the kitchen.</summary>
    public void ReleasePreorderOnArrival(Reservation reservation, string locationId)
    {
        var order = OpenBills(locationId).FirstOrDefault(o => Field(o, "reservationId") == reservation.Id);
        _ = ReleaseAsync(order?.OrderId, locationId, reservation.Id, true);
    }

    private async Task ReleaseAsync(string? orderId, string locationId, string? reservationId, bool onArrival)
    {
        if (!Online) return;
        try
        {
            await CallAsync("orders/release-preorder", new JsonObject
            {
                ["orderId"] = orderId, ["reservationId"] = reservationId, ["locationId"] = locationId, ["onArrival"] = onArrival, ["staff"] = ActorJson(),
            }, _life.Token).ConfigureAwait(false);
            Update(t => orderId is not null && t.TargetOrder?.OrderId == orderId ? t with { PreorderCanRelease = false } : t);
            _ = _services.Orders?.RefreshAsync();
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "release pre-order"); }
    }

    // ── coupons ──

    /// <summary>Applies a coupon code to the ticket; the refusal's text, null when applied.</summary>
    public async Task<string?> ApplyCouponAsync(string code) => await ApplyCouponCodeAsync(code).ConfigureAwait(false) switch
    {
        PosCouponResult.Applied => null,
        PosCouponResult.Invalid i => i.Reason,
        _ => Words.Offline(_locale),
    };

    /// <summary>Checks a coupon code with the server and puts it on the ticket (on an order that exists, saved there).</summary>
    public async Task<PosCouponResult> ApplyCouponCodeAsync(string code)
    {
        var t = Taking.Value;
        if (PosCoupon.Normalize(code) is not { } normalized) return new PosCouponResult.Invalid("format");
        if (t.Location is null || !Online) return new PosCouponResult.Unavailable();
        JsonObject reply;
        try
        {
            reply = await CallAsync("coupons/apply", new JsonObject
            {
                ["code"] = normalized, ["locationId"] = t.Location.Id, ["orderId"] = t.TargetOrder?.OrderId, ["subtotal"] = t.CheckDiscountBase,
                ["phone"] = t.Customer?.Digits,
            }, _life.Token).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new PosCouponResult.Invalid(e.ErrorCode ?? "invalid"); }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "coupon"); return new PosCouponResult.Unavailable(); }
        if (Str(reply["error"]) is { Length: > 0 } error) return new PosCouponResult.Invalid(error);
        var coupon = new PosAppliedCoupon(Str(reply["code"]) ?? normalized, Str(reply["type"]) ?? "amount", Num(reply["value"]) ?? 0, Num(reply["amount"]) ?? 0);
        Update(s => s with { Coupon = coupon });
        return new PosCouponResult.Applied(coupon);
    }

    /// <summary>Why the ticket cannot take a coupon code now (no open bill, one already on it, offline); null when it can.</summary>
    public Task<string?> CouponCodeNowAsync(CancellationToken ct)
    {
        var t = Taking.Value;
        string? refusal = t.Location is null || t.TargetOrder is null ? Words.NothingToSend(_locale)
            : t.Coupon is { } c ? c.Code
            : !Online ? Words.Offline(_locale)
            : null;
        return Task.FromResult(refusal);
    }

    /// <summary>Checks a picked code with the server without applying it; the refusal's code, null when the code is good.</summary>
    public async Task<string?> ResolveCouponCodeAsync(string code, CancellationToken ct)
    {
        if (PosCoupon.Normalize(code) is not { } normalized) return "format";
        if (Taking.Value.Location is not { } loc || !Online) return Words.Offline(_locale);
        try
        {
            var reply = await CallAsync("coupons/check", new JsonObject { ["code"] = normalized, ["locationId"] = loc.Id, ["subtotal"] = Taking.Value.CheckDiscountBase }, ct)
                .ConfigureAwait(false);
            return Str(reply["error"]);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return e.ErrorCode ?? "invalid"; }
    }

    /// <summary>Takes the coupon off the ticket (on an order that exists, the server first); the refusal's text, null when done.</summary>
    public async Task<string?> RemoveCouponAsync()
    {
        var t = Taking.Value;
        if (t.Coupon is null) return null;
        if (t.TargetOrder is { } order)
        {
            if (!Online) return Words.Offline(_locale);
            try { await CallAsync("coupons/remove", new JsonObject { ["orderId"] = order.OrderId, ["code"] = t.Coupon.Code }, _life.Token).ConfigureAwait(false); }
            catch (Exception e) when (e is not OperationCanceledException) { return Words.SendFailed(_locale, e.Message); }
        }
        Update(s => s with { Coupon = null });
        return null;
    }

    // ── staff credentials ──

    /// <summary>A manager sets an employee's PIN (with the manager's session ticket).</summary>
    public Task<StaffCredentialsMsg> SetStaffPinAsync(string targetSub, string pin, string? ticket, CancellationToken ct) =>
        CredentialAsync("staff/set-pin", new JsonObject { ["targetSub"] = targetSub, ["pin"] = pin, ["ticket"] = ticket }, StaffCredentialsMsg.PinSaved, ct);

    /// <summary>A manager sets (or, empty, clears) an employee's badge.</summary>
    public Task<StaffCredentialsMsg> SetStaffBadgeAsync(string targetSub, string? badge, string? ticket, CancellationToken ct) =>
        CredentialAsync("staff/set-badge", new JsonObject { ["targetSub"] = targetSub, ["badge"] = string.IsNullOrWhiteSpace(badge) ? null : badge.Trim(), ["ticket"] = ticket },
            string.IsNullOrWhiteSpace(badge) ? StaffCredentialsMsg.BadgeCleared : StaffCredentialsMsg.BadgeSaved, ct);

    private async Task<StaffCredentialsMsg> CredentialAsync(string path, JsonObject body, StaffCredentialsMsg done, CancellationToken ct)
    {
        try
        {
            await CallAsync(path, body, ct).ConfigureAwait(false);
            return done;
        }
        // The sheet's own decoder reads the refusal (a server without badges answers 404/501 to a badge save).
        catch (StaffApiException e) { return StaffCredentialsFlow.ErrorOf(e, badge: path == "staff/set-badge"); }
        catch (HttpRequestException) { return StaffCredentialsMsg.AuthNetwork; }
    }

    // ── receipts beyond the sale ──

    /// <summary>
    /// What refunding a gift card or membership sold on a receipt gives back (<paramref name="preview"/>: only asks;
    /// else the card or membership is closed, once per receipt). A refusal throws <see cref="StoredValueRefundException"/>.
    /// </summary>
    public async Task<StoredValueRefundQuote> StoredValueRefundAsync(string locationId, Receipt sale, StoredValueKind kind,
        IReadOnlyDictionary<int, double> remaining, bool preview, CancellationToken ct)
    {
        var path = kind is StoredValueKind.Membership ? "memberships/refund" : "giftcards/refund";
        try
        {
            var reply = await CallAsync(path, new JsonObject
            {
                ["locationId"] = locationId, ["receiptId"] = sale.Id, ["orderId"] = sale.OrderId, ["preview"] = preview, ["opId"] = "svr_" + sale.Id,
                ["remaining"] = new JsonObject([.. remaining.Select(kv => KeyValuePair.Create(kv.Key.ToString(CultureInfo.InvariantCulture), (JsonNode?)kv.Value))]),
            }, ct).ConfigureAwait(false);
            return new StoredValueRefundQuote((long)(Num(reply["refundMinor"]) ?? 0), Str(reply["label"]) ?? "", Flag(reply["duplicate"]));
        }
        catch (StaffApiException e) { throw new StoredValueRefundException(e.ErrorCode, e.Message); }
    }

    /// <summary>The QR a receipt copy prints for claiming its loyalty points; null when the receipt may no longer take a guest or the server gives no code.</summary>
    public async Task<PayQrLine?> LoyaltyClaimQrAsync(Receipt receipt, string locationId, TakingLoyaltySettings loyalty, string domain, string caption,
        CancellationToken ct)
    {
        if (!LoyaltyClaim.ReceiptClaimable(receipt.Type, receipt.OrderId, receipt.IssuedAt, loyalty, NowMs()) || !Online || string.IsNullOrWhiteSpace(domain)) return null;
        try
        {
            var reply = await CallAsync("loyalty/claim-code", new JsonObject { ["locationId"] = locationId, ["orderId"] = receipt.OrderId, ["receiptId"] = receipt.Id }, ct)
                .ConfigureAwait(false);
            return Str(reply["code"]) is { Length: > 0 } code ? new PayQrLine($"https://{domain.Trim().TrimEnd('/')}/claim/{Uri.EscapeDataString(code)}", caption) : null;
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "loyalty claim code"); return null; }
    }

    /// <summary>A receipt searched in the account's other locations (<paramref name="scope"/>); offline it fails as unreachable.</summary>
    public async Task<NetworkLookupResult> NetworkLookupAsync(string locationId, string query, IReadOnlyList<string> scope, bool cloudReachable, CancellationToken ct)
    {
        if (!cloudReachable || !Online) throw new NetworkLookupFailure(NetworkLookupError.Unreachable);
        JsonObject reply;
        try
        {
            reply = await CallAsync("receipts/network-lookup", new JsonObject
            {
                ["locationId"] = locationId, ["query"] = query.Trim(), ["locations"] = new JsonArray([.. scope.Select(s => (JsonNode)JsonValue.Create(s)!)]),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.ErrorCode is "NO_TARGET_SCOPE" or "no_target_scope") { throw new NetworkLookupFailure(NetworkLookupError.NO_TARGET_SCOPE); }
        catch (StaffApiException) { throw new NetworkLookupFailure(NetworkLookupError.UNAVAILABLE); }
        catch (HttpRequestException) { throw new NetworkLookupFailure(NetworkLookupError.Unreachable); }
        var matches = (reply["matches"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(m => ReceiptOf(m["receipt"] as JsonObject) is { } r
                ? new NetworkMatch(Str(m["locationId"]) ?? r.LocationId ?? "", r, [.. (m["refunds"] as JsonArray ?? []).OfType<JsonObject>().Select(ReceiptOf).OfType<Receipt>()])
                : null)
            .OfType<NetworkMatch>().ToList();
        return new NetworkLookupResult(matches, ViewJson.Strings(reply["failed"]), Flag(reply["truncated"]));
    }

    /// <summary>Prints a gift (or exchange) receipt of a sale with the lines given, through the receipts journal to the location's printer.</summary>
    public async Task PrintGiftReceipt(string locationId, Receipt receipt, IReadOnlyList<GiftReceiptLine> lines, IReadOnlyDictionary<int, double> amounts,
        CancellationToken ct)
    {
        var opId = PosGiftReceipt.NewOpId(receipt.Id, null);
        var res = await ReceiptCommandAsync("receipt.gift", opId, new JsonObject
        {
            ["opId"] = opId, ["locationId"] = locationId, ["receiptId"] = receipt.Id, ["stationId"] = _services.StationId, ["code"] = PosGiftReceipt.Code(receipt),
            ["lines"] = ToJson(lines), ["amounts"] = new JsonObject([.. amounts.Select(kv => KeyValuePair.Create(kv.Key.ToString(CultureInfo.InvariantCulture), (JsonNode?)kv.Value))]),
        }, ct).ConfigureAwait(false);
        if (res is JournalRpcResult.Refused r) throw new InvalidOperationException("gift receipt refused: " + (r.Code ?? "unknown"));
        if (res is JournalRpcResult.Uncertain) throw new IOException("gift receipt: the registry did not answer");
    }

    /// <summary>
    /// A refund without a receipt, step by step (each reported to <paramref name="progress"/>, a resume skips what was
    /// done): the refund receipt is recorded, cash leaves the drawer, the fiscal register prints the refund.
    /// </summary>
    public async Task<NoReceiptRefundProgress> RefundWithoutReceiptAsync(NoReceiptRefundRequest req, IProgress<NoReceiptRefundProgress> progress,
        CancellationToken ct)
    {
        var lines = req.Lines.Where(l => l.Valid).ToList();
        var total = RefundNoReceipt.Total(lines, req.Currency);
        var state = req.Resume;
        if (state is null)
        {
            var payload = new JsonObject
            {
                ["opId"] = req.OpBase + "-rc", ["type"] = "refund", ["noReceipt"] = true, ["locationId"] = req.LocationId, ["shiftId"] = req.ShiftId,
                ["method"] = PayMethodWire(req.Method), ["restock"] = req.Restock, ["reason"] = req.Reason, ["currency"] = req.Currency, ["country"] = req.Country,
                ["audit"] = AuditJson(req.Audit), ["total"] = total,
                ["items"] = new JsonArray([.. lines.Select((l, i) => (JsonNode)new JsonObject
                {
                    ["idx"] = i, ["name"] = l.Name, ["itemId"] = l.ItemId, ["variantId"] = l.VariantId, ["qty"] = l.Qty, ["unitPrice"] = l.Price,
                    ["lineTotal"] = Math.Round(l.Qty * l.Price, 2, MidpointRounding.AwayFromZero),
                })]),
            };
            var res = await ReceiptCommandAsync("receipt.refund", req.OpBase + "-rc", payload, ct).ConfigureAwait(false);
            if (res is JournalRpcResult.Refused r) throw new InvalidOperationException("refund refused: " + (r.Code ?? "unknown"));
            if (res is JournalRpcResult.Uncertain or JournalRpcResult.NoJournal) throw new RefundUncertainException("the registry did not answer for " + req.OpBase);
            var refund = ReceiptOf(res is JournalRpcResult.Delivered { ReplyJson: { } json } ? JsonNode.Parse(json) as JsonObject : null) ?? new Receipt
            {
                Id = req.OpBase + "-rc", Type = "refund", LocationId = req.LocationId, ShiftId = req.ShiftId, Currency = req.Currency, IssuedAt = NowIso(),
                Reason = req.Reason, Audit = req.Audit, Total = -total, Subtotal = -total, Pending = true, Cashier = Actor(),
                Items = [.. lines.Select((l, i) => new ReceiptItem(i, l.Name, -l.Qty, l.Price, -Math.Round(l.Qty * l.Price, 2, MidpointRounding.AwayFromZero)) { ItemId = l.ItemId })],
                Payments = [new ReceiptPayment(PayMethodWire(req.Method), -total)],
            };
            state = new NoReceiptRefundProgress(refund, req.Method != ReceiptPayMethod.Cash, false);
            progress.Report(state);
        }
        if (!state.CashDone)
        {
            await AddShiftMovementAsync(req.LocationId, req.ShiftId, CashMovementType.PayOut, total, req.Reason ?? "refund", req.OpBase + "-mv", ct).ConfigureAwait(false);
            state = state with { CashDone = true };
            progress.Report(state);
        }
        if (!state.FiscalDone)
        {
            var fiscal = _services.Fiscal is { } channel
                ? await channel.SaleAsync(req.LocationId, new JsonObject { ["type"] = "refund", ["kind"] = "refund", ["opId"] = req.OpBase + "-fz", ["receipt"] = ToJson(state.Refund) }, ct)
                    .ConfigureAwait(false)
                : new FiscalOutcome(false, true, null);
            state = state with { FiscalDone = fiscal.Ok || fiscal.Skipped, Fiscal = fiscal };
            progress.Report(state);
        }
        RecordRisk("refund_no_receipt", req.LocationId, total, req.Reason ?? "", receiptId: state.Refund.Id, paymentMethod: PayMethodWire(req.Method));
        return state;
    }

    // ── back-office pages ──

    /// <summary>The back-office page of a payment section of the location (opened by a manager from the pay sheet).</summary>
    public Task<string?> PaySectionConfigureUrlAsync(string section, string locationId, string? adminWebBase, string locale, CancellationToken ct) =>
        WebPageAsync(adminWebBase, locale, "settings/payments", new() { ["location"] = locationId, ["section"] = section }, ct);
}
