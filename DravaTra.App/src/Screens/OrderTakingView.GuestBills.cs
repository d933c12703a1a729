/*
 * Prints guest pre-checks from the split-bill sheet and starts checkout either for one guest's
 * share or for the whole ticket. PrintGuestBillAsync hands one guest to PrintGuestRoundsAsync,
 * which does the real work. That method saves any unsent lines, picks the requested guests' shares
 * from the split bill and prints them as one paper or one per guest. It then reports the outcome
 * and, for a printed pre-check, marks the order on the server. The _printingBill flag is shared
 * with other bill prints and keeps two from running at once.
 */
using System.Globalization;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Host;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>A guest's pre-check from the split-bill sheet; lines not yet sent are saved to the bill first.</summary>
    private Task PrintGuestBillAsync(int guestNo, bool unsent) =>
        _ui.TargetOrder is { } order
            ? PrintGuestRoundsAsync(order, _ui.Table?.Name ?? order.QrCodeName ?? order.QrCode, order.OrderNumber, order.LocationId,
                serial: false, guestNos: [guestNo], preApplied: !unsent, precheck: true)
            : Task.CompletedTask;

    /// <summary>Starts paying: one guest's share of the bill when <paramref name="byGuest"/>, else the whole ticket.</summary>
    private Task BeginCheckoutAsync(bool byGuest, int guestNo)
    {
        // Without a target order, a by-guest request falls through to paying the whole ticket.
        if (byGuest && _ui.TargetOrder is { } order) return GuestPayAsync(order, guestNo);
        Pay();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Pre-checks of the given guests' rounds: one paper for all of them, or one each when <paramref name="serial"/>.
    /// Unsent lines are saved first unless <paramref name="preApplied"/>; a <paramref name="precheck"/> that printed
    /// is marked on the order like a table pre-check.
    /// </summary>
    private async Task PrintGuestRoundsAsync(OrderSummary order, string? tableLabel, int orderNumber, string? locationId,
        bool serial, IReadOnlyList<int> guestNos, bool preApplied, bool precheck)
    {
        // Only one bill print runs at a time; a second request just repeats the printing notice.
        if (_printingBill)
        {
            Session.ShowFlash(PosAppStrings.BillPrinting);
            return;
        }
        if (!preApplied)
        {
            // Only Saved or SentToKitchen lets printing go on; any other save result stops before
            // anything is printed.
            var save = await _taking.Host.SaveBillAsync(Session.Life);
            if (save.Kind is not (BillSaveKind.Saved or BillSaveKind.SentToKitchen))
            {
                BillStep($"счёт {order.OrderId}: гостевой пречек — позиции не сохранены ({save.Kind})");
                Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
                return;
            }
        }
        // Requested guests who have no share drop out silently; if none are left, the load-failed
        // notice shows.
        var shares = PosSplitBill.Guests(Ctl.Taking.Value).Where(s => guestNos.Contains(s.GuestNo)).ToList();
        if (shares.Count == 0)
        {
            Session.ShowFlash(PosAppStrings.BillLoadFailed);
            return;
        }
        // An empty locationId falls back to the order's own location.
        var loc = string.IsNullOrEmpty(locationId) ? order.LocationId : locationId;
        var channel = PosGuestPaper.Channel(order);
        // The flag is set only after every early return, so those returns never leave it stuck.
        _printingBill = true;
        Session.ShowFlash(PosAppStrings.BillPrinting);
        using var touch = PosPrintTouch.Begin();
        try
        {
            // The paper settings come first because the printer target is chosen from them, and
            // the target is then used to refine those same settings.
            var ap = PosGuestPaper.Applied(Session, "pos.precheck", loc, channel);
            var target = PosBillPrinters.PrecheckTarget(Session, loc, false, null, ap);
            ap = await PosGuestPaper.WithCapsAsync(Session, ap, target, Session.Life);
            var langs = PosGuestPaper.Langs(Session, order, ap);
            var shown = Session.PrecheckText();
            var paper = ReceiptLang.PaperText(langs, Session.PrecheckText);
            var branding = PosGuestPaper.Branding(Session, loc, ap);
            var number = orderNumber.ToString(CultureInfo.InvariantCulture);
            var printed = false;
            PrecheckOutcome? last = null;
            // With serial, each share is its own group, so guests 1 and 3 give two papers;
            // otherwise one group holds both and one paper prints.
            foreach (var group in serial ? shares.Select(s => new[] { s }) : [shares.ToArray()])
            {
                var lines = group.SelectMany(s => s.Lines).ToList();
                // The paper total is the rounded sum of the guests' totals, with midpoints rounded
                // away from zero.
                var total = Math.Round(group.Sum(s => s.Total), 2, MidpointRounding.AwayFromZero);
                // Option names and combo picks share one detail list, and blank entries are
                // dropped.
                var bill = new BillData(number, tableLabel, _ui.Currency,
                    [.. lines.Select(l => new BillData.Line(l.Title, l.Quantity, l.LineTotal,
                        [.. (l.OptionNames ?? []).Concat(l.ComboSelections ?? []).Where(o => !string.IsNullOrWhiteSpace(o))]))],
                    Math.Round(lines.Sum(l => l.GrossTotal), 2, MidpointRounding.AwayFromZero),
                    Math.Round(lines.Sum(l => l.LineDiscountAmount), 2, MidpointRounding.AwayFromZero), 0, 0, 0, 0, total);
                var doc = GuestPaper.Precheck(bill, paper, BillTime.Paper(DateTimeOffset.Now), branding, channel, langs, null, loc,
                    PosGuestPaper.TipPresets(Session, loc), null, true, ap);
                doc = PosPaperDocs.BillFill(doc, ap, branding, channel, paper, langs);
                // Each paper gets a fresh operation id; last keeps only the latest paper's
                // outcome.
                last = await PosGuestPaper.PrintAsync(Session, ap, loc, doc, PrecheckPrinter.NewOpId(), shown, "precheck", target, Session.Life);
                if (last is PrecheckOutcome.Failed failed) BillProblem("guest-precheck", failed.Reason);
                // printed is true if any paper printed, even when a later one failed.
                printed |= last.IsPrinted;
            }
            // The notice reflects only the final paper; earlier failures were already reported
            // through BillProblem.
            var text = last switch
            {
                PrecheckOutcome.Fiscal => PosAppStrings.BillPrintedOnRegister,
                PrecheckOutcome.Queued => PosAppStrings.BillPrintQueued,
                PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
                _ => PosAppStrings.BillPrintedOk,
            };
            if (precheck && printed)
            {
                // UTC time in ISO-8601 form with milliseconds and a trailing Z.
                var at = DateTimeOffset.UtcNow.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                var mark = await Session.Monitor.MarkPrecheckPrintedAsync(order, at);
                // The precheck is noted locally only after the server accepted the mark; otherwise
                // the notice shows the mark error, or "—" when there is none.
                if (mark.Success) Ctl.NotePrecheck(order.OrderId, at);
                else text = PosAppStrings.BillPrecheckMarkFailed(mark.Error ?? "—");
            }
            Session.ShowFlash(text);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is not caught here and propagates; any other error is reported and
            // flashed.
            BillProblem("guest-precheck", ex.Message, ex);
            Session.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
        finally
        {
            // The flag is cleared on every path, including cancellation.
            _printingBill = false;
        }
    }
}
