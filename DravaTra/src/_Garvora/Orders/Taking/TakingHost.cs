using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Scan;
using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace Garvora.Orders.Taking;

/// <summary>
/// The register's taking flow over <see cref="PosOrderController"/>: new tickets, opening a bill or a table, parking and
/// saving bills, exchanges after a refund, and the scans the ticket takes (table codes, item codes, product barcodes).
/// While a payment runs the ticket is not switched. An unpaid order loaded for hand-over is handed over as soon as the
/// order list shows it paid.
/// </summary>
public sealed class TakingHost
{
    private readonly PosOrderController _ctl;
    private readonly Func<bool> _paying;
    private readonly Func<IReadOnlyList<OrderSummary>> _ownOrders;
    private readonly Func<string, string> _folderForOrder;
    private readonly Action<string, string> _onPaidExist;
    private string? _handOver;

    public TakingHost(PosOrderController controller, Func<bool> paying, Func<IReadOnlyList<OrderSummary>> ownOrders,
        Func<string, string> folderForOrder, Action<string, string> onPaidExist)
    {
        _ctl = controller;
        _paying = paying;
        _ownOrders = ownOrders;
        _folderForOrder = folderForOrder;
        _onPaidExist = onPaidExist;
        _ctl.Taking.Changed += _ => CheckHandOver();
    }

    /// <summary>A new, empty ticket at the ticket's location; nothing while a payment runs.</summary>
    public void NewTicket()
    {
        if (_paying()) return;
        _ctl.StartNewOrder(_ctl.Taking.Value.Location?.Id);
    }

    /// <summary>Starts at a table: its open bill when it has one, else a new ticket seated at it.</summary>
    public void StartOrderAt(TableCode table, string? locationId)
    {
        if (_paying()) return;
        var loc = locationId ?? table.LocationId;
        if (_ownOrders().FirstOrDefault(o => o.LocationId == loc && o.QrCode == table.Id && IsOpenBill(o)) is { } bill)
        {
            OpenOrder(bill);
            return;
        }
        _ctl.StartNewOrder(loc);
        if (_ctl.Taking.Value.AvailableTables.All(t => t.Id != table.Id))
            _ctl.SetTableCodes([.. _ctl.Taking.Value.AvailableTables, table]);
        _ctl.SelectTable(table);
    }

    /// <summary>Opens a bill on the ticket to add to it (at its table, when it has one).</summary>
    public void OpenOrder(OrderSummary order)
    {
        if (_paying()) return;
        _ctl.StartAddItems(order, order.QrCode);
    }

    /// <summary>
    /// Hands over an order: a paid one at once; an unpaid one is loaded on the ticket for payment and handed over once
    /// the order list shows it paid.
    /// </summary>
    public void HandOverAfterPay(OrderSummary order)
    {
        if (OmniOrders.IsPaid(order))
        {
            _onPaidExist(order.OrderId, _folderForOrder(order.LocationId));
            return;
        }
        _handOver = order.OrderId;
        OpenOrder(order);
    }

    /// <summary>A new ticket for the goods a guest takes in exchange for a refund.</summary>
    public void StartExchange(string refundReceiptId)
    {
        if (_paying()) return;
        _ctl.StartExchange(refundReceiptId);
    }

    /// <summary>Parks the ticket as a draft bill and starts a new one.</summary>
    public Task<SubmitResult> ParkAsync(CancellationToken ct) => _ctl.ParkTicketAsync(ct);

    /// <summary>
    /// Saves the ticket as a bill that stays on the ticket: a parked bill is saved as a draft and opened again; a new
    /// ticket goes to the kitchen as a live order, and new lines of a live order as its next round. Offline nothing is
    /// sent and the save counts as queued.
    /// </summary>
    public async Task<BillSave> SaveBillAsync(CancellationToken ct)
    {
        var t = _ctl.Taking.Value;
        if (t.UnsentCount == 0 && t.TargetOrder is { } kept) return new BillSave(BillSaveKind.Saved, kept);
        if (!_ctl.HostOnline) return new BillSave(BillSaveKind.Queued, null);
        var draft = t.DraftMode;
        var res = draft ? await _ctl.ParkTicketAsync(ct).ConfigureAwait(false) : await _ctl.SubmitTicketAsync(ct).ConfigureAwait(false);
        if (res.OrderId is null) return new BillSave(BillSaveKind.Failed, null);
        var bill = _ownOrders().FirstOrDefault(o => o.OrderId == res.OrderId) ?? _ctl.Taking.Value.TargetOrder
            ?? new OrderSummary { OrderId = res.OrderId, LocationId = t.Location?.Id ?? "", Status = draft ? "draft" : "open" };
        if (draft) _ctl.StartAddItems(bill, t.Table?.Id);
        return new BillSave(draft ? BillSaveKind.Saved : BillSaveKind.SentToKitchen, bill);
    }

    /// <summary>
    /// A scan on the ticket: a table code seats the ticket (or opens the table's bill), an item's code or a product's
    /// barcode adds it (a weighed item goes to the scale first, an item with choices opens its options).
    /// </summary>
    public async Task<ScanFeedback> HandleScanAsync(string code, CancellationToken ct)
    {
        var text = _ctl.Text;
        code = code.Trim();
        if (_ctl.ScanIntercept is { } grab && grab(code) is { } taken) return taken;
        var t = _ctl.Taking.Value;
        if (code.Length == 0)
            return new(text["PosScanUndecodable", "Could not read code {code}"].Replace("{code}", code), ScanTone.Error, false);
        if (t.TargetOrder is { Status: "completed" or "closed" or "cancelled" })
            return new(text["PosScanTicketClosed", "This order is closed"], ScanTone.Error, false);
        if (t.AvailableTables.FirstOrDefault(c => string.Equals(c.Id, code, StringComparison.OrdinalIgnoreCase)) is { } table && t.Location is { } here)
        {
            StartOrderAt(table, here.Id);
            return new(table.Name, ScanTone.Success, false);
        }
        var (item, sku) = await _ctl.ItemByCodeAsync(code, ct).ConfigureAwait(false);
        if (item is null)
            return new(text["PosScanNotFound", "No item with code {code}"].Replace("{code}", code), ScanTone.Error, false, code);
        if (item.Stoplist || t.OffSchedule(item))
            return new(text["PosScanUnavailable", "{name} is not available"].Replace("{name}", item.Name), ScanTone.Error, false);
        if (item.SoldByWeight && sku is null && _ctl.RequestWeigh(item))
            return new(text["PosScanZeroWeight", "Put the item on the scale"], ScanTone.Neutral, false);
        if (sku is null && PosOrderController.NeedsChoices(item))
        {
            _ctl.OpenItemOptions(item);
            return new(item.Name, ScanTone.Neutral, false);
        }
        if (_ctl.AddLine(item, new Dictionary<string, string>(), [], 1, false, null, false, sku) is null)
            return new(_ctl.Taking.Value.Error ?? text["PosScanUnavailable", "{name} is not available"].Replace("{name}", item.Name), ScanTone.Error, false);
        return new(text["PosScanAdded", "Added: {name}"].Replace("{name}", item.Name), ScanTone.Success);
    }

    private void CheckHandOver()
    {
        if (_handOver is not { } id || _paying()) return;
        if (_ownOrders().FirstOrDefault(o => o.OrderId == id) is not { } order || !OmniOrders.IsPaid(order)) return;
        _handOver = null;
        _onPaidExist(order.OrderId, _folderForOrder(order.LocationId));
    }

    private static bool IsOpenBill(OrderSummary o) =>
        o.Status is not ("completed" or "closed" or "cancelled" or "canceled" or "refunded") && !OmniOrders.IsPaid(o);
}

/// <summary>How saving the ticket as a bill ended, and the bill when there is one.</summary>
public sealed record BillSave(BillSaveKind Kind, OrderSummary? Bill);
