/*
 * Opens the bill-merge sheet for the target order and carries out the chosen action. A choice
 * either moves the bill to another table or merges two bills through the controller. OpenMerge
 * builds the options from the freshest order snapshot, and RunMergeAsync reports the result as a
 * flash.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Hall.Timeline;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private void OpenMerge()
    {
        var target = _ui.TargetOrder;
        if (target == null) return;
        // A draft with unsent lines blocks the merge.
        if (_ui.DraftMode && _ui.Lines.Count > 0)
        {
            Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
            return;
        }
        // The monitor's copy of the order is preferred, matched by id ignoring case, over the UI's
        // copy.
        var snap = Session.Monitor.Orders.Orders.FirstOrDefault(o =>
            string.Equals(o.OrderId, target.OrderId, StringComparison.OrdinalIgnoreCase)) ?? target;
        var options = Ctl.MergeOptionsFor(snap);
        var currency = Session.CurrencyOf(snap.LocationId);
        // Declared as null first so the close callback can refer to the view it belongs to.
        BillMergePickView? view = null;
        view = new BillMergePickView(
            options,
            HallT,
            () => Session.Network.IsOnline(),
            amount => Ux.Price(amount, currency),
            async choice =>
            {
                // A precheck is fetched only when the choice yields a precheck target; otherwise
                // the callback gives null.
                var precheckTarget = BillMergePick.PrecheckTarget(options, choice);
                return precheckTarget != null ? await Ctl.PrecheckAtAsync(precheckTarget, Session.Life) : null;
            },
            choice => RunMergeAsync(options, choice),
            () => _shell.Close(view!));
        _shell.Open(view, "merge", SheetPlacement.Right, ShortHeight);
    }

    private async Task<bool> RunMergeAsync(BillMergeOptions options, BillMergeChoice choice)
    {
        var t = HallT;
        // A table-bills choice with a table moves the whole order to that table instead of
        // merging.
        if (choice?.Kind == BillMergeKind.TableBills && choice.Table is { } table)
        {
            var order = options.Current;
            var unconfirmed = PosAppStrings.BillTransferUnconfirmed(order.OrderNumber, table.Name);
            var moved = await Session.Monitor.TransferOrderToTableAsync(order, table.Id, table.Name,
                unconfirmed, t.MergeMovedDone);
            if (!moved.Success)
            {
                // A known block reason is shown through its localized "Bill" key; otherwise the
                // transfer error is shown, or the unconfirmed text when there is none.
                var block = TableTransfer.Block(order, table.Id, order.LocationId);
                Session.ShowFlash(block is { } reason
                    ? PosAppStrings.Table.Get("Bill" + TransferLogic.BlockKey(reason))
                    : moved.Error ?? unconfirmed);
                return false;
            }
            Session.ShowFlash(t.MergeMovedDone);
            // The order is reopened with the new table's id and name in its QR fields.
            _taking.OpenOrder(order with { QrCode = table.Id, QrCodeName = table.Name });
            return true;
        }
        var pair = BillMergePick.MergePair(options, choice);
        // A choice that gives no pair of bills does nothing and returns false.
        if (pair is not (var first, var second, var note)) return false;
        MoveLinesOutcome outcome;
        try { outcome = await Ctl.MergeBillsAsync(first, second, note, Session.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("taking", "объединение счетов", e);
            // A failure other than cancellation is logged and turned into a Failed outcome, so it
            // still gets an error text.
            outcome = new MoveLinesOutcome.Failed();
        }
        var error = MoveLinesTexts.From(Session.Text).OutcomeError(outcome, OrdersStrings.NoStaffAccess);
        // A null error means success; an empty error shows no flash at all.
        if (error == null) Session.ShowFlash(t.MergeDone);
        else if (error.Length > 0) Session.ShowFlash(error);
        // The return value comes from ClosesSheet for this outcome.
        return MoveLinesTexts.ClosesSheet(outcome);
    }
}
