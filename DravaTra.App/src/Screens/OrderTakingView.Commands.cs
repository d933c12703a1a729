using System.Windows.Controls;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.UI.Controls;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Hotel;
using DravaTra.Service.Parcels;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>The quick chips may ride in the category strip: the strip is on the screen and has chips to show.</summary>
    private bool QuickStripShown =>
        TakingMenuPanel.Shows(_ui.View, Scr, "categoryStrip") && _area is { } area && area.Strip != CategoryStripKind.None;

    /// <summary>Rebuilds the screen head and the top strip, whose chips read per-order choices when built.</summary>
    private void Rebuild()
    {
        RenderHead();
        RenderTop();
    }

    // ---- shared terminal: after the save ----

    /// <summary>
    /// Ends a shared-terminal save once the kitchen question (if any) is answered: the screen goes where the setting
    /// says — the tables, a new ticket, or stays on the saved bill.
    /// </summary>
    private void FinishSharedSave((string?, int?) before, string orderId, string after, PosSharedSave.Plan plan)
    {
        var (table, number) = before;
        Session.Log.Info("shared", $"счёт {orderId} сохранён ({(plan.KeepOrder ? "счёт" : "отложен")}; стол {table ?? "—"}, №{number?.ToString() ?? "—"}) → {after}");
        switch (after)
        {
            case "tables":
                _shell.OpenHall();
                break;
            case "new":
                _taking.NewTicket();
                break;
        }
        QueueRender();
    }

    /// <summary>The kitchen question's "print the changes": closes the question and prints what the save held back.</summary>
    private Func<Task> SharedAskChanges(GarvoraDialog dlg, string orderId, PosSharedTerminalTexts t)
    {
        dlg.Close(true);
        return async () =>
        {
            if (Session.KitchenPrint is not { } kitchen) return;
            // Null: the save left nothing for the kitchen.
            if (await kitchen.PrintAskedAsync(orderId, Session.Life) is null) Session.ShowFlash(t.AskNone);
        };
    }

    /// <summary>The kitchen question's guest pre-check: closes the question and prints the saved bill's pre-check.</summary>
    private Func<Task> SharedAskPrecheck(GarvoraDialog dlg, string orderId, PosSharedTerminalTexts t)
    {
        dlg.Close(true);
        return () => _ui.TargetOrder?.OrderId == orderId ? PrintTableBillAsync() : Task.CompletedTask;
    }

    // ---- hotel ----

    /// <summary>Charges the ticket to a guest's room folio: the folios of the location, with meal packages where the hotel sells them.</summary>
    private void OpenRoomCharge()
    {
        if ((_ui.Location ?? Session.CurrentLocation) is not { } loc) return;
        var scope = new RoomChargeScope
        {
            owner = this,
            loc = loc,
            currency = _ui.Currency,
            amount = _ui.Total,
            ticketLines = [.. _ui.AllLines],
        };
        scope.reload = () => scope.view?.Reload();
        var data = new RoomChargeViewData(PosPaymentCommandsTexts.ForLocale(Session.Locale), scope.amount, scope.Price,
            scope.Folios, scope.IsLoading, scope.FolioError, scope.Refresh,
            id => Hotel.RoomName(id), scope.ChargeAsync)
        {
            Meals = scope.Meals,
            TicketGuests = Math.Max(1, _ui.Guests ?? 1),
            ConfirmMeal = scope.ChargeMealAsync,
            SettleOf = scope.SettleOf,
            Settle = scope.Settle,
            Slip = RoomChargeSlipButton(loc),
        };
        scope.view = new RoomChargeView(data, scope.Close);
        Action changed = scope.OnHotelChanged;
        Hotel.Changed += changed;
        // The subscription ends with the sheet.
        scope.view.Closed += () => Hotel.Changed -= changed;
        _shell.Open(scope.view, "room-charge", SheetPlacement.Right, 520);
        scope.Refresh();
        _ = scope.LoadMealsAsync();
    }
}
