/*
 * Adds the gift-receipt command and its dialog. The command closes the ticket sheet and opens the
 * dialog, which appears at once while a receipt loads in the background. The receipt is found by
 * an explicit id, by the last receipt of the open shift, or by a number or code typed or scanned
 * into the pick box. Loading reads the receipt history off the UI thread and returns the receipt,
 * its remaining refundable quantities and an offline flag. A sequence counter drops stale loads,
 * and printing plans the lines before sending them to the controller.
 */
using System.Windows.Controls;
using Garvora.Core.Support;
using Garvora.UI.Controls;
using Keyboard = DravaTra.App.Screens.DialogKeyboard;
using DravaTra.App.Strings;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private PosGiftReceiptTexts GrTexts => PosGiftReceiptTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The four delegates respond only to the id "giftReceipt"; any other id gets null or false.
    /// </summary>
    private PosCommandHandler GiftReceiptCommands() => new(
        c => c.With("giftReceipt.on", true),
        id => id == "giftReceipt" ? "🎁 " + GrTexts.Command : null,
        id =>
        {
            if (id != "giftReceipt") return false;
            CloseTicketSheet();
            _ = OpenGiftReceiptAsync();
            return true;
        },
        id => id == "giftReceipt" ? GrTexts.CommandHint : null);

    private async Task<(Receipt? receipt, IReadOnlyDictionary<int, double>? remaining, bool offline)> LoadGiftReceiptAsync(
        string locationId, string? pick, string? receiptId = null)
    {
        try
        {
            // The history stays open until the Task.Run body, which is awaited inside the using,
            // has finished; a null history is reported as offline.
            using var history = await Session.Controller.OpenReceiptsHistoryAsync(locationId, Session.Life);
            if (history == null) return (null, null, true);
            return await Task.Run(() =>
            {
            Receipt? receipt;
            // An explicit id wins; with no pick, the last receipt of the open shift is used, or a
            // shift id of null when the shift is not open; otherwise the pick text is searched.
            if (receiptId != null) receipt = history.Details(receiptId);
            else if (pick == null)
            {
                var cashShift = _shell.Models.Shift.State.Value.Current;
                receipt = history.LastOfShift(cashShift is { IsOpen: true } ? cashShift.Id : null);
            }
            else
            {
                var code = PosGiftReceipt.Parse(pick);
                // A text that is not a gift-receipt code is read as bare digits after trimming,
                // with no sign allowed: " 42 " gives 42, while "-5" gives 0 and skips the search.
                var number = code?.Number ?? (int.TryParse(pick.Trim(),
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var bare) ? bare : 0);
                receipt = null;
                if (number > 0)
                {
                    // Searches the first 200 hits for the number text and keeps the first sale
                    // with exactly that number at this location; a code pick must also pass
                    // Matches.
                    var row = history.QueryPage(new ReceiptFilter
                    {
                        Query = number.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    }, null, 200).Items.Select(s => s.Receipt).FirstOrDefault(r =>
                        r.Type == "sale" && r.Number == number && r.LocationId == locationId
                        && (code == null || PosGiftReceipt.Matches(r, pick)));
                    if (row != null) receipt = history.Details(row.Id);
                }
            }
            // A receipt that is missing or not allowed comes back without remaining quantities and
            // not offline, which keeps Print disabled.
            if (receipt == null || !PosGiftReceipt.Allowed(receipt))
                return ((Receipt?)receipt, (IReadOnlyDictionary<int, double>?)null, false);
            return (receipt, history.RefundContext(receipt.Id)?.Remaining, false);
            }, Session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Any failure other than cancellation is logged and reported as offline, so the dialog
            // shows a flash instead of an error.
            Session.Log.Error("gift-receipt", "подарочный чек: загрузка чеков", e);
            return (null, null, true);
        }
    }

    /// <summary>
    /// False when no screen layout is resolved.
    /// </summary>
    internal bool GiftReceiptPlaced => Scr.Resolved?.Placement.ContainsKey("giftReceipt") ?? false;

    internal void OpenGiftReceiptFor(string receiptId) => OpenGiftReceiptAsync(receiptId);

    private async Task OpenGiftReceiptAsync(string? receiptId = null)
    {
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location == null) return;
        var t = GrTexts;
        // The days box starts from the stored exchange days, or empty when none are stored.
        var prefs = PosGiftReceipt.PrefsOf(Session.Prefs.GiftReceiptPrefs(location.Id));
        Receipt? receipt = null;
        IReadOnlyDictionary<int, double>? remaining = null;
        var loading = true;
        var busy = false;
        var pickError = false;
        var qty = new Dictionary<int, double>();
        var days = Ux.Input(Ux.Id("pos-gift-receipt-days"), t.DaysLabel,
            prefs.ExchangeDays?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", true, false, 4);
        var pick = Ux.Input(Ux.Id("pos-gift-receipt-pick"), t.PickOther, "", false, false, 24);
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        var dialog = new GarvoraDialog { Title = "🎁 " + t.Title,
            PrimaryText = "🖨️ " + t.Print, SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-gift-receipt-print"),
            SecondaryTestId = Ux.Id("pos-gift-receipt-close") };
        // Incremented by each load so that only the newest one may write its result.
        var loadSeq = 0;

        void Render()
        {
            host.Content = Ux.Column([
                Ux.Body(loading ? t.Loading
                    : receipt == null ? t.NotFound
                    : receipt.Number.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                days,
                pick,
            ]);
            // Printing needs a finished load, no print in progress, and a receipt that passes
            // Allowed.
            dialog.PrimaryEnabled = !loading && !busy && receipt != null && PosGiftReceipt.Allowed(receipt);
            dialog.PrimaryIsBusy = busy;
        }

        async Task DoLoad(string? picked)
        {
            loading = true;
            remaining = null;
            Render();
            var seq = ++loadSeq;
            // The receipt id given to the dialog applies only to loads with no pick text.
            var loaded = await LoadGiftReceiptAsync(location.Id, picked, picked == null ? receiptId : null);
            // A load that finishes after a newer one has started is discarded.
            if (seq != loadSeq) return;
            receipt = loaded.receipt;
            remaining = loaded.remaining;
            if (loaded.offline) Session.ShowFlash(t.Offline);
            loading = false;
            // A pick that found nothing sets pickError, which the next edit of the pick box
            // clears.
            pickError = picked != null && receipt == null;
            qty.Clear();
            Render();
        }

        void OnPick(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_shell.Scans.ActiveInput != pick || !Keyboard.IsScanBoundary(e.Key)) return;
            e.Handled = true;
            _ = DoLoad(pick.Text);
        }
        pick.KeyDown += OnPick;

        void OnPickChanged(object sender, TextChangedEventArgs e)
        {
            if (!pickError) return;
            pickError = false;
            Render();
        }
        pick.TextChanged += OnPickChanged;

        void OnDays(object sender, TextChangedEventArgs e)
        {
            // Every edit of the days text is passed to the preferences before re-rendering.
            prefs.OnEdit(days.Text);
            Render();
        }
        days.TextChanged += OnDays;

        async Task PrintAsync()
        {
            if (receipt == null) return;
            // The receipt is planned with the chosen quantities and remaining amounts, and empty
            // extra collections.
            var prepared = PosGiftReceipt.Plan(receipt, qty, remaining, [], []);
            busy = true;
            Render();
            try
            {
                // Success or failure is shown as a flash, and busy is cleared in the finally
                // either way.
                await Session.Controller.PrintGiftReceipt(location.Id, prepared.Receipt, prepared.Lines, prepared.Amounts, Session.Life);
                Session.ShowFlash(t.Printed);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Session.Log.Warn("gift-receipt", "подарочный чек: печать", ex);
                Session.ShowFlash(t.PrintFailed);
            }
            finally
            {
                busy = false;
                Render();
            }
        }

        bool BeforePrimary()
        {
            // Ignored while no receipt is loaded, a load is running or a print is in progress;
            // returning false keeps the dialog open.
            if (receipt == null || loading || busy) return false;
            _ = PrintAsync();
            return false;
        }
        dialog.BeforePrimary = BeforePrimary;

        Render();

        dialog.Content = Scrolled(host, 520);
        // The dialog is shown without awaiting, so the first load runs while it is visible; the
        // method returns only after the dialog closes.
        var shown = GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-gift-receipt-modal"));
        await DoLoad(null);
        await shown;
    }
}
