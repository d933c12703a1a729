using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Cache;

namespace DravaTra.Controller;

public sealed partial class PosOrderController : IAsyncDisposable
{
    private PinOperator? _operator;
    private readonly CancellationTokenSource _life = new();

    /// <summary>The ticket while the taking surface is open; null otherwise.</summary>
    public TakingUi? Ticket => Taking.Value.Active ? Taking.Value : null;

    /// <summary>The operator who signed in with a PIN or badge; orders and risk events carry them.</summary>
    public void SetActiveOperator(PinOperator? op) => _operator = op;

    // ── open bills ──

    /// <summary>The location's open bills in the live feed (not closed, cancelled or paid out), newest first; all locations for null.</summary>
    public IReadOnlyList<Garvora.Core.Models.OrderSummary> OpenBills(string? locationId) =>
        _services.Orders is not { } feed ? []
        : [.. feed.Orders.Where(o => (locationId is null || o.LocationId == locationId)
                && o.Status is not ("completed" or "cancelled" or "canceled" or "closed" or "refunded"))
            .OrderByDescending(o => o.CreatedAt ?? "", StringComparer.Ordinal)];

    /// <summary>The storage folder of a location's orders.</summary>
    public string? OrderFolderOf(string locationId) => _services.Orders?.FolderOf(locationId);

    // ── choice memory ──

    /// <summary>The register's memory of the cashier's choices (order type, quantity) for the day; null until built.</summary>
    public PosChoiceMemoryBook? ChoiceMemory { get; set; }

    /// <summary>How long a choice is remembered, per choice id (<c>shift</c>; null: not at all); set by the screen.</summary>
    public Func<string, string?>? ChoiceRemember { get; set; }

    /// <summary>The target the order-type choice picks a table with on its own; set by the screen.</summary>
    public Func<string?>? ChoiceAutoTable { get; set; }

    /// <summary>Passes a shift, location, workspace or operator event to the choice memory.</summary>
    public void OnChoiceMemoryEvent(PosChoiceMemoryEvent ev) => ChoiceMemory?.Apply(ev);

    // ── tip, order type ──

    /// <summary>Sets the tip the guest chose on the ticket (null: none).</summary>
    public void SetTicketTip(PosTicketTip? tip) => Update(t => t with { TicketTip = tip });

    /// <summary>Undoes an order type the ticket took on its own from a table pick: the table goes and the type returns to the default.</summary>
    public void UndoAutoTable() => Update(t => t.OrderTypeAutoFrom is null || t.TargetOrder is not null ? t
        : t with { OrderTypeAutoFrom = null, Table = null, OrderType = t.Location is { } l ? DefaultOrderType(l) : null });

    // ── delivery ──

    /// <summary>A quote is due for a delivery ticket with an address and no fresh quote (none yet, or stale).</summary>
    public static bool DeliveryQuoteDue(TakingUi ui) =>
        ui.IsDeliveryTicket && ui.Delivery is { Geocoding: false } d && !string.IsNullOrWhiteSpace(d.Address)
        && (ui.DeliveryQuote is null || ui.DeliveryStale);

    /// <summary>
    /// Sets the delivery details as typed. A fee typed by hand (<paramref name="feeProvided"/>) overrides the zone's fee;
    /// clearing it returns to the zone's. A changed address makes the quote stale.
    /// </summary>
    public void SetDeliveryDetails(string name, string phone, string address, string? notes, string? payMethod, string? feeText, bool feeProvided = false) =>
        Update(t =>
        {
            if (!t.IsDeliveryTicket) return t;
            var before = t.Delivery;
            double? manual = before?.ManualFee;
            if (feeProvided)
                manual = double.TryParse((feeText ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) && f >= 0
                    ? Math.Round(f, 2, MidpointRounding.AwayFromZero) : null;
            var draft = new TakingUi.DeliveryDraft(name.Trim(), phone.Trim(), address.Trim(), string.IsNullOrWhiteSpace(notes) ? null : notes.Trim(),
                manual, false, false, payMethod);
            var moved = before is null || !string.Equals(before.Address, draft.Address, StringComparison.Ordinal);
            return Fees(t with { Delivery = draft, DeliveryStale = t.DeliveryQuote is not null && moved });
        });

    /// <summary>Works the delivery fee and notices out again from the quote and the cart (after the cart changed).</summary>
    public void RecalcDeliveryFee() => Update(Fees);

    private static TakingUi Fees(TakingUi t)
    {
        if (!t.IsDeliveryTicket || t.DeliveryQuote is not { } q) return t with { DeliveryFeeForCart = null, DeliveryNotices = TakingUi.DeliveryNoticeSet.None };
        var sum = t.Subtotal - t.CheckDiscountAmount;
        var free = q.FreeFrom is { } from && sum >= from;
        return t with
        {
            DeliveryFeeForCart = q.OutsideZone ? null : free ? 0 : q.Fee,
            DeliveryNotices = new TakingUi.DeliveryNoticeSet(q.OutsideZone,
                q.MinOrder is { } min && sum < min ? min : null, q.FreeFrom is { } ff && free ? ff : null),
        };
    }

    // ── customer ──

    /// <summary>
    /// Attaches a guest to the ticket; on an order that exists the server records it first. Returns the failure text,
    /// null when attached.
    /// </summary>
    public async Task<string?> AttachCustomerAsync(PosTicketCustomer customer, string? operatorSub, CancellationToken ct = default)
    {
        var t = Taking.Value;
        if (t.TargetOrder is { } order)
        {
            if (_services.Post is not { } post || _services.IsOnline?.Invoke() == false) return Words.Offline(_locale);
            try
            {
                await post.PostAsync("orders/customer", new JsonObject
                {
                    ["orderId"] = order.OrderId,
                    ["phone"] = customer.Phone,
                    ["name"] = customer.Name,
                    ["operatorSub"] = operatorSub ?? _operator?.Sub,
                }, ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Report(e, "attach customer");
                return Words.SendFailed(_locale, e.Message);
            }
        }
        Update(s => s with { Customer = customer });
        NoteAttached(customer, operatorSub);
        return null;
    }

    // ── staff ──

    /// <summary>Checks a PIN with the server; the employee it belongs to (with a session ticket), or null when no one has it.</summary>
    public Task<PinOperator?> VerifyPinAsync(string pin, CancellationToken ct) => VerifyAsync("staff/verify-pin", "pin", pin, ct);

    /// <summary>Checks a staff badge the same way.</summary>
    public Task<PinOperator?> VerifyBadgeAsync(string badge, CancellationToken ct) => VerifyAsync("staff/verify-badge", "badge", badge, ct);

    private async Task<PinOperator?> VerifyAsync(string path, string field, string value, CancellationToken ct)
    {
        if (_services.Post is not { } post) return null;
        var reply = await post.PostAsync(path, new JsonObject
        {
            [field] = value,
            ["stationId"] = _services.StationId,
            ["locationId"] = Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke(),
        }, ct).ConfigureAwait(false);
        if (reply?["sub"] is not JsonValue s || !s.TryGetValue(out string? sub) || sub.Length == 0) return null;
        return new PinOperator
        {
            Sub = sub,
            Name = reply["name"]?.ToString(),
            Role = reply["role"]?.ToString(),
            Ticket = reply["ticket"]?.ToString(),
            Pos = reply["pos"] as JsonObject is { } pos ? pos.DeepClone().AsObject() : null,
            Access = reply["locations"] is JsonArray locs ? new OperatorAccess([.. locs.Select(l => l?.ToString() ?? "").Where(l => l.Length > 0)]) : OperatorAccess.Everywhere,
        };
    }

    // ── variants (SKU) ──

    /// <summary>Whether the item sells in sizes (its first variant group has two or more).</summary>
    public bool HasSkuMatrix(string itemId) => MenuItem(itemId)?.VariantGroups.FirstOrDefault()?.Variants.Count > 1;

    /// <summary>A line's variant can change while the line is unsent and not locked.</summary>
    public bool SkuLineEditable(Garvora.Orders.Taking.TicketLine line) =>
        !line.KitchenLocked && Taking.Value.Lines.Any(l => l.LineId == line.LineId);

    /// <summary>The variant picker's data for an item of the menu; null when the menu no longer has it.</summary>
    public Task<DravaTra.Catalog.PosSkuPickData?> SkuPickDataAsync(string itemId, CancellationToken ct) =>
        Task.FromResult(MenuItem(itemId) is { } item ? DravaTra.Catalog.PosSkuPickData.Of(item, DateTimeOffset.UtcNow) : null);

    /// <summary>Stops the controller's background work and sends what the risk journal still holds.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_life.IsCancellationRequested) return;
        _life.Cancel();
        if (!_risk.IsEmpty && _services.Post is not null && _services.IsOnline?.Invoke() != false && Interlocked.Exchange(ref _draining, 1) == 0)
            await DrainRiskAsync().ConfigureAwait(false);
        _life.Dispose();
    }
}
