/*
 * Runs the shared-terminal save and the kitchen-print question that may follow it.
 * SharedSaveSubmitAsync builds a plan from the shared-terminal config and table mode and stores it
 * in _sharedPlan. It then parks the order, submits the draft as a ticket, or saves it as a bill,
 * and holds the kitchen print's question while that runs. AfterSharedSave must run after it,
 * because it reads the same _sharedPlan. When the plan asks, SharedAskAsync shows a dialog and
 * calls the finish step once the dialog closes; otherwise the finish step runs straight away.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private PosSharedTerminal SharedCfg => _ui.View.MenuExtras.SharedTerminal;

    private bool SharedTableMode => ServiceMode == PosServiceMode.Table;

    /// <summary>
    /// Pairs the table name with the target order's number; either part is null when no table or no
    /// target order is set.
    /// </summary>
    private (string?, int?) SharedSaveContext() =>
        (_ui.Table?.Name, _ui.TargetOrder?.OrderNumber);

    // Shared-terminal save: park the order, or keep it as a saved bill.
    // The kitchen print is held while the terminal still has to ask.
    private async Task<SubmitResult> SharedSaveSubmitAsync()
    {
        // Kept in a field so AfterSharedSave acts on this save's plan; the next save overwrites
        // it.
        _sharedPlan = PosSharedSave.PlanOf(SharedCfg, SharedTableMode);
        // Captured once so the release in finally reaches the same object that was held.
        var kitchen = Session.KitchenPrint;
        if (_sharedPlan.Ask) kitchen?.HoldAsk(true);
        try
        {
            if (!_sharedPlan.KeepOrder)
                return await _taking.Host.ParkAsync(Session.Life);
            // A parked bill sent goes to the kitchen as a live order; saving it as a bill would park it again.
            if (_ui.DraftMode) return await Ctl.SubmitTicketAsync(Session.Life);
            var save = await _taking.Host.SaveBillAsync(Session.Life);
            // Only Saved and SentToKitchen return the bill's order id; every other kind returns
            // SubmitResult.None instead.
            switch (save.Kind)
            {
                case BillSaveKind.Saved:
                case BillSaveKind.SentToKitchen:
                    return new SubmitResult(save.Bill.OrderId, false);
                case BillSaveKind.Queued:
                    Session.ShowFlash(AutoSaveTexts.Queued);
                    return SubmitResult.None;
                default:
                    return SubmitResult.None;
            }
        }
        finally
        {
            // Runs even when parking or saving throws, so a hold set above is always lifted.
            if (_sharedPlan.Ask) kitchen?.HoldAsk(false);
        }
    }

    private void AfterSharedSave(SubmitResult res, (string?, int?) before)
    {
        var orderId = res.OrderId;
        // With no order id there is nothing to finish or ask about.
        if (orderId == null) return;
        var after = PosSharedSave.After(SharedCfg, SharedTableMode, true);
        // Copied locally so Finish uses this save's plan even if _sharedPlan is replaced while the
        // dialog is open.
        var plan = _sharedPlan;
        if (plan.Ask)
        {
            // Not awaited; Finish is called from the dialog's finally block, so both paths call it
            // exactly once.
            _ = SharedAskAsync(orderId, Finish);
            return;
        }
        Finish();

        void Finish() => FinishSharedSave(before, orderId, after, plan);
    }

    // Asks what of the saved order goes to the kitchen printer.
    private async Task SharedAskAsync(string orderId, Action finish)
    {
        var t = PosSharedTerminalTexts.ForLocale(Session.Locale);
        // The buttons only record the chosen action; it runs after the dialog closes, and the
        // primary "none" button leaves it null.
        Func<Task>? run = null;
        var body = Ux.Column(6, Array.Empty<UIElement>());
        var dlg = new GarvoraDialog
        {
            Title = "🖨 " + t.AskTitle,
            Content = body,
            PrimaryText = t.AskNone,
            PrimaryTestId = Ux.Id("pos-shared-ask-none"),
            ShowSecondary = false
        }.TestId("pos-shared-ask");
        body.Children.Add(Ux.Caption(t.AskHint));
        body.Children.Add(Ux.Button(t.AskChanges, Ux.Id("pos-shared-ask-changes"),
            () => run = SharedAskChanges(dlg, orderId, t), ButtonKind.Primary, enabled: true));
        body.Children.Add(Ux.Caption(t.WholeOrder));
        var target = _ui.TargetOrder;
        // Precheck is offered only when the saved order is the current target order, with ids
        // compared case-insensitively.
        var canPrecheck = target != null
            && string.Equals(target.OrderId, orderId, StringComparison.OrdinalIgnoreCase);
        body.Children.Add(Ux.Button(t.PrecheckGuest, Ux.Id("pos-shared-ask-precheck"),
            () => run = SharedAskPrecheck(dlg, orderId, t), ButtonKind.Normal, enabled: canPrecheck));
        await GarvoraDialogs.ShowAsync(this, dlg);
        try
        {
            if (run != null) await run();
        }
        finally
        {
            // Runs even when the chosen action throws, so the order is always released and the
            // save always finished.
            Session.KitchenPrint?.DropAsked(orderId);
            finish();
        }
    }
}
