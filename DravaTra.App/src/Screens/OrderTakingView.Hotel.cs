/*
 * Adds the room-charge and bar pre-authorisation commands. Their facts depend on the location's
 * business type, on the folios loaded for the location and on whether a card terminal is present.
 * Folios are refreshed as a side effect of computing facts, at most once per TTL for each
 * location. TicketFolio finds the folio for the current ticket, and ChargeToRoomAsync posts a
 * charge to it and watches the result.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.Hotel;
using DravaTra.Service.Parcels;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// The model is looked up on every access, but its Changed event is wired to a
    /// dispatcher-queued render only once per view.
    /// </summary>
    private PosHotelModel Hotel
    {
        get
        {
            var model = PosHotelModel.For(Session);
            if (!_hotelWired)
            {
                _hotelWired = true;
                model.Changed += () => Dispatcher.BeginInvoke(QueueRender);
            }
            return model;
        }
    }

    private PosCommandHandler HotelCommands() => new(
        c =>
        {
            var loc = _ui.Location ?? Session.CurrentLocation;
            var byBusiness = RoomCharge.IsHotel(loc?.BusinessType);
            var tabs = BarPreauth.HasFolios(loc?.BusinessType);
            // Computing the facts may start a folio refresh, which is not awaited.
            if (tabs && loc != null) EnsureFolios(loc);
            // preauth.tab is set only when a folio resolves for the current ticket.
            return c.With("room.hotel", byBusiness)
                .With("preauth.folios", tabs)
                .With("preauth.tab", tabs && TicketFolio() != null)
                .With("preauth.terminal", _shell.Models.Card.Terminal.Value != null);
        },
        id => id switch
        {
            "roomCharge" => "🛏️ " + DravaTra.Service.Parcels.PosPaymentCommandsTexts.ForLocale(Session.Locale).RoomCharge,
            "barPreauth" => "💳 " + BarPreauthTexts.ForLocale(Session.Locale).Command
                + (BarPreauth.ActiveTerminalHold(TicketFolio()) == null ? "" : " ●"),
            _ => null,
        },
        id =>
        {
            switch (id)
            {
                case "roomCharge":
                    CloseTicketSheet();
                    OpenRoomCharge();
                    return true;
                case "barPreauth":
                    CloseTicketSheet();
                    OpenBarPreauth();
                    return true;
                default:
                    return false;
            }
        },
        id => id == "barPreauth"
            ? BarPreauth.OffReason(BarPreauthTexts.ForLocale(Session.Locale), TicketFolio() != null,
                _shell.Models.Card.Terminal.Value != null)
            : null);

    private void EnsureFolios(LocationInfo loc)
    {
        // A refresh is skipped when the last read was for the same location and is either still in
        // flight or completed within FoliosTtl; switching location always refreshes.
        if (_folioRead is { } read && read.Item1 == loc.Id
            && (read.Item3 || DateTime.UtcNow - read.Item2 <= FoliosTtl))
            return;
        // Offline, nothing is stamped, so the next evaluation tries again.
        if (!Session.Network.IsOnline()) return;
        RefreshFoliosAsync(loc);
    }

    private async Task RefreshFoliosAsync(LocationInfo loc)
    {
        // The read is stamped as in flight before the await, so fact evaluations in the meantime
        // do not start a second refresh.
        _folioRead = (loc.Id, DateTime.UtcNow, true);
        try
        {
            await Hotel.RefreshAsync(loc.Id, RoomCharge.IsHotel(loc.BusinessType), Session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("hotel", "счета точки", e);
        }
        // The completion stamp is written after a logged failure too, so a failed refresh also
        // waits out the TTL.
        _folioRead = (loc.Id, DateTime.UtcNow, false);
    }

    private PosFolio? TicketFolio()
    {
        var loc = _ui.Location ?? Session.CurrentLocation;
        if (loc == null) return null;
        var id = _ui.FolioId;
        // An explicit folio id wins when that folio is loaded for the location; otherwise the
        // folio of the target order is used, and with no target order there is none.
        if (!string.IsNullOrEmpty(id) && Hotel.FoliosAt(loc.Id).FirstOrDefault(f => f.Id == id) is { } folio)
            return folio;
        return _ui.TargetOrder is { } order ? Hotel.FolioOfOrder(loc.Id, order.OrderId) : null;
    }

    private async Task<bool> ChargeToRoomAsync(LocationInfo loc, PosFolio f, MealChoice? meal, double rest)
    {
        var attemptAt = RoomCharge.AttemptAt(DateTimeOffset.UtcNow);
        var texts = PosPaymentCommandsTexts.ForLocale(Session.Locale);
        // A reason text exists only when a meal is chosen, with its label put in place of {meal}.
        var reason = meal == null
            ? null
            : texts.MealReason.Replace("{meal}", MealPackage.Label(texts, meal.Meal), StringComparison.Ordinal);
        // The slip input is built only for a positive remainder, before the charge is posted.
        var slip = rest > 0 ? RoomChargeSlipInputOf(loc, f, rest) : null;
        var outcome = await Ctl.ChargeToFolioAsync(f.Id, f.Label, meal, reason, Session.Life);
        // On failure any non-empty error is flashed and false is returned, with no watch started.
        if (!outcome.Ok)
        {
            if (!string.IsNullOrEmpty(outcome.Error)) Session.ShowFlash(outcome.Error);
            return false;
        }
        Session.ShowFlash(RoomChargeTexts.ForLocale(Session.Locale).FolioSentToTab);
        // Messages from the charge watch are flashed on the UI dispatcher.
        Hotel.WatchCharge(loc.Id, f.Id, outcome.OrderId, attemptAt,
            msg => Dispatcher.BeginInvoke(() => Session.ShowFlash(msg)));
        // The slip is printed without awaiting, and only after a successful charge.
        if (slip != null) AutoRoomChargeSlipAsync(loc, slip, outcome.OrderId);
        return true;
    }
}
