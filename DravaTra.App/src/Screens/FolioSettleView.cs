/*
 * Settles or pays a hotel folio: it shows the folio's balance, lets the user pick cash, card or a
 * cash-plus-card split, shows change or the card remainder as the user types, and hands a
 * settlement plan to the supplied Run delegate. Render rebuilds the body and ends by calling
 * RenderLive, which rebuilds only the live panel and then RenderFooter, so every redraw also
 * refreshes the confirm button's enabled state. The folio is read again through the Folio delegate
 * on each render and each confirm, so a folio that has gone shows an error and disables confirm.
 * ConfirmAsync holds busy for the length of Run and then stores the outcome in done, after which
 * Render draws only the summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Hotel;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// What the folio settlement sheet needs: its texts, the folio (re-read on every
/// render), the stay, the room's name, money formatting and the settlement run.
/// </summary>
public sealed record FolioSettleViewData(
    FolioSettleTexts Texts,
    Func<PosFolio?> Folio,
    FolioStay Stay,
    string RoomName,
    Func<double, string> Money,
    Func<FolioSettlePlan, Task<FolioSettleDone>> Run)
{
    /// <summary>
    /// Optional banner text, shown only while the balance is above zero.
    /// </summary>
    public string? HoldBadge { get; init; }
}

/// <summary>What a completed settlement produced, for the summary screen.</summary>
public sealed record FolioSettleDone(double Total, double Change, string Method, string? ReceiptNumber, bool StayOpen);

/// <summary>
/// Hooks into the host sheet through IPosSheet: dismiss, back, enter, reload and closed
/// notifications.
/// </summary>
public sealed class FolioSettleView : UserControl, IPosSheet
{
    private readonly FolioSettleViewData d;
    private readonly Action close;
    private readonly ContentControl body;
    private readonly ContentControl footer;
    /// <summary>
    /// Holds the change or card-remainder text; it is moved into each new column so keystrokes can
    /// replace just its content without rebuilding the body.
    /// </summary>
    private readonly ContentControl live;
    /// <summary>
    /// Both text boxes are created once and reused across renders, so typed text is kept when the
    /// user switches method and the body is rebuilt.
    /// </summary>
    private readonly TextBox cash;
    private readonly TextBox splitCash;
    /// <summary>
    /// Either "cash" or "card"; a split payment is stored as method "cash" with split set.
    /// </summary>
    private string method = "cash";
    private bool split;
    /// <summary>
    /// True while Run is awaited; it blocks dismissal, reload and a second confirm.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Set once a run finishes; from then on Render draws only the summary.
    /// </summary>
    private FolioSettleDone? done;

    public FolioSettleView(FolioSettleViewData data, Action close)
    {
        d = data;
        this.close = close;
        FolioSettleTexts t = data.Texts;
        body = new ContentControl { IsTabStop = false, Focusable = false };
        footer = new ContentControl { IsTabStop = false, Focusable = false };
        live = new ContentControl { IsTabStop = false, Focusable = false };
        cash = Ux.Input(Ux.Id("pos-folio-cash-input"), t.Received);
        // Typing refreshes only the live panel and footer, not the whole body.
        cash.TextChanged += (_, _) => RenderLive();
        splitCash = Ux.Input(Ux.Id("pos-folio-split-cash"), t.SplitCash);
        splitCash.TextChanged += (_, _) => RenderLive();
        string title = "💰 " + (PayOnly ? t.FolioStayPayTitle : t.FolioSettleTitle);
        // The close callback is ignored while a run is in progress.
        Content = PosSheet.Frame(title, body, () => { if (!busy) close(); }, "pos-folio-settle", footer,
            Ux.Id("pos-folio-settle-close"), dismissible: true);
        Render();
    }

    /// <summary>A stay that is not departing only pays its balance; there is no
    /// bill to close yet.</summary>
    private bool PayOnly => d.Stay != FolioStay.Departure;

    /// <summary>The folio's net outstanding balance; 0 when no folio.</summary>
    private double Balance
    {
        get
        {
            PosFolio? folio = d.Folio();
            return folio is null ? 0 : FolioMoney.Balance(folio);
        }
    }

    public bool CanDismiss => !busy;

    public void OnClosed()
    {
    }

    /// <summary>
    /// Returns the same busy flag that blocks dismissal.
    /// </summary>
    public bool OnBack() => busy;

    public bool OnEnter()
    {
        // Once settled, Enter closes the sheet; otherwise it starts a confirm without awaiting it,
        // and ConfirmAsync returns early on its own when busy or blocked.
        if (done is not null)
        {
            close();
            return true;
        }

        _ = ConfirmAsync();
        return true;
    }

    public void Reload()
    {
        // The summary is the receipt and must not be swapped out; a busy sheet
        // renders when the run ends.
        if (done is null && !busy)
        {
            Render();
        }
    }

    // ------------------------------------------------------------ main view

    private void Render()
    {
        FolioSettleTexts t = d.Texts;
        if (done is { } finished)
        {
            RenderDone(finished);
            return;
        }

        PosFolio? folio = d.Folio();
        if (folio is null)
        {
            body.Content = Ux.Muted(t.FolioSettleError);
            footer.Content = PosSheet.Actions(Ux.Button(t.NextGuest, Ux.Id("pos-folio-settle-next"), close, ButtonKind.Normal, true));
            return;
        }

        double balance = FolioMoney.Balance(folio);
        StackPanel column = new StackPanel();
        if (!string.IsNullOrEmpty(folio.Label))
        {
            column.Children.Add(Ux.Text(folio.Label, "Garvora.Text.Body", bold: true));
        }

        if (!string.IsNullOrEmpty(d.RoomName))
        {
            column.Children.Add(Ux.Caption(t.FolioRoomBadge.Replace("{name}", d.RoomName, StringComparison.Ordinal)));
        }

        // Non-finite payment amounts count as zero; the 0.005 threshold keeps sub-cent totals from
        // showing a paid line.
        double paid = folio.Payments.Sum(p => double.IsFinite(p.Amount) ? p.Amount : 0);
        if (paid > 0.005)
        {
            column.Children.Add(Ux.Caption(t.FolioPaidAlready + ": " + d.Money(paid)));
        }

        string bigText = t.FolioBalance + ": " + d.Money(balance);
        column.Children.Add(Ux.Group("pos-folio-balance", Ux.Text(bigText, "Garvora.Text.Title", bold: true), bigText));

        if (d.Stay == FolioStay.Active)
        {
            column.Children.Add(Ux.Banner(t.FolioStayHint, BannerTone.Info, Ux.Id("pos-folio-stay-hint")));
        }
        else if (d.Stay == FolioStay.Unknown)
        {
            column.Children.Add(Ux.Banner(t.FolioStayUnknownHint, BannerTone.Warning, Ux.Id("pos-folio-stay-hint")));
        }

        if (FolioSettle.Overpaid(folio))
        {
            // An overpaid folio has a negative balance, so -balance gives the positive amount,
            // e.g. a balance of -12.5 shows as 12.50.
            string overpaid = t.OverpaidTitle.Replace("{amount}", d.Money(-balance), StringComparison.Ordinal)
                + " " + (PayOnly ? t.OverpaidStayHint : t.OverpaidRefundHint);
            column.Children.Add(Ux.Banner(overpaid, BannerTone.Warning, Ux.Id("pos-folio-overpaid")));
        }

        // Pay-method chips; split payment is only offered when money is owed.
        if (balance > 0 || (!PayOnly && balance < 0))
        {
            // This block is reached when money is owed, or on departure when the balance is
            // negative; in the second case only cash and card are offered, since the split chip
            // needs a positive balance.
            List<UIElement> chips =
            [
                Ux.Chip("💵 " + t.PayCash, method == "cash" && !split, "pos-folio-pay-cash", () => Pick("cash", false)),
                Ux.Chip("💳 " + t.PayCard, method == "card" && !split, "pos-folio-pay-card", () => Pick("card", false)),
            ];
            if (balance > 0)
            {
                chips.Add(Ux.Chip("💵+💳 " + t.SplitPay, split, "pos-folio-pay-split", () => Pick("cash", true)));
            }

            column.Children.Add(Ux.Wrap([.. chips]));
        }

        // Amount-received entry, a split cash field, and quick tap-to-fill cash:
        // the exact amount first, then common denominations.
        if (balance > 0 && split)
        {
            // A WPF element can have only one parent, and the previous column may still hold this
            // box, so it is detached before being added again.
            Detach(splitCash);
            column.Children.Add(splitCash);
            column.Children.Add(Ux.Caption(t.SplitHint));
        }
        else if (balance > 0 && method == "cash")
        {
            Detach(cash);
            column.Children.Add(cash);
            // The first QuickCash value is labelled as the exact amount; tapping a chip writes its
            // value in invariant "0.##" format, e.g. 45.5 becomes "45.5", and the TextChanged
            // handler then updates the change.
            column.Children.Add(Ux.Wrap([.. FolioSettle.QuickCash(balance).Select((v, i) =>
                Ux.Chip(i == 0 ? t.ExactAmount : d.Money(v), false,
                    i == 0 ? Ux.Id("pos-folio-exact-cash") : Ux.Id($"pos-folio-quick-cash-{i}"),
                    () => cash.Text = v.ToString("0.##", CultureInfo.InvariantCulture)))]));
        }

        if (balance > 0 && d.HoldBadge is { } badge)
        {
            column.Children.Add(Ux.Banner(badge, BannerTone.Info, Ux.Id("pos-folio-hold-badge")));
        }

        Detach(live);
        column.Children.Add(live);
        if (busy)
        {
            // Shown because ConfirmAsync renders once after setting busy.
            column.Children.Add(new LoadingBox());
        }

        body.Content = Ux.Group("pos-folio-settle-body", column, bigText);
        RenderLive();
    }

    private static void Detach(FrameworkElement element)
    {
        if (element.Parent is Panel panel)
        {
            panel.Children.Remove(element);
        }
    }

    private void Pick(string newMethod, bool newSplit)
    {
        method = newMethod;
        split = newSplit;
        Render();
    }

    /// <summary>The remaining card part of a split payment and the change due on a
    /// cash payment, recomputed on every keystroke.</summary>
    private void RenderLive()
    {
        FolioSettleTexts t = d.Texts;
        double total = Balance;
        StackPanel column = new StackPanel();
        if (total > 0 && split)
        {
            // The card part is shown only when 0 < typed < total, e.g. total 80 and typed 30 gives
            // 50.00, rounded to two places with midpoint away from zero.
            double typed = FolioSettle.ParseAmount(splitCash.Text);
            if (typed > 0 && typed < total)
            {
                string text = t.SplitCard + ": " + d.Money(Math.Round(total - typed, 2, MidpointRounding.AwayFromZero));
                column.Children.Add(Ux.Group("pos-folio-split-card", Ux.Text(text, "Garvora.Text.Body", bold: true), text));
            }
        }
        else if (total > 0 && method == "cash")
        {
            double received = FolioSettle.ParseAmount(cash.Text);
            // The tiny margin lets an exact cash amount count as enough despite floating-point
            // error; e.g. total 45.5 and received 50 shows change 4.50, while 40 shows the
            // insufficient-cash text unless the field is empty.
            if (received + 0.000000001 >= total)
            {
                string text = t.Change + ": " + d.Money(Math.Max(0, received - total));
                column.Children.Add(Ux.Group("pos-folio-change", Ux.Text(text, "Garvora.Text.Body", bold: true), text));
            }
            else if (!string.IsNullOrEmpty(cash.Text))
            {
                column.Children.Add(Ux.Text(t.InsufficientCash, "Garvora.Text.Body", Ux.Rgb(0xB91C1C, 1), false));
            }
        }

        live.Content = column;
        RenderFooter();
    }

    private void RenderFooter()
    {
        FolioSettleTexts t = d.Texts;
        // With no folio the confirm button is always disabled, whatever the inputs.
        bool reverting = d.Folio() is null;
        bool blocked = reverting || FolioSettle.Blocked(busy, PayOnly, Balance, method, cash.Text, split, splitCash.Text);
        string label = busy ? t.Saving : PayOnly ? t.FolioStayPay : t.FolioClose;
        // The button can be stale by the time it is clicked, so ConfirmAsync repeats the block
        // check against the folio it reads then.
        footer.Content = PosSheet.Actions(Ux.Button(label, Ux.Id("pos-folio-settle-confirm"), () => ConfirmAsync(), ButtonKind.Primary, !blocked));
    }

    private async Task ConfirmAsync()
    {
        // Reads the folio again rather than trusting the one drawn on screen.
        if (busy || d.Folio() is not { } folio)
        {
            return;
        }

        // busy was already checked above, so it is passed as false here; the balance comes from
        // the freshly read folio.
        if (FolioSettle.Blocked(busy: false, PayOnly, FolioMoney.Balance(folio), method, cash.Text, split, splitCash.Text))
        {
            return;
        }

        // The plan is built from the inputs before busy is set; the render after setting busy
        // shows the saving label and loading box and disables confirm.
        FolioSettlePlan plan = FolioSettle.Plan(folio, d.Stay, method, cash.Text, split, splitCash.Text);
        busy = true;
        Render();
        FolioSettleDone outcome;
        try
        {
            outcome = await d.Run(plan);
        }
        finally
        {
            busy = false;
        }

        // With done set, Reload does nothing and Render shows the summary from now on.
        done = outcome;
        Render();
    }

    /// <summary>The settled summary: total, change and receipt number.</summary>
    private void RenderDone(FolioSettleDone done)
    {
        FolioSettleTexts t = d.Texts;
        StackPanel column = new StackPanel();
        string title = done.StayOpen ? t.FolioStayPaid : t.FolioSettled;
        column.Children.Add(Ux.Text("✅ " + title, "Garvora.Text.Title", bold: true));
        column.Children.Add(Ux.Text(t.Total + ": " + d.Money(done.Total), "Garvora.Text.Body"));
        // As with the paid line, change below half a cent is not shown.
        if (done.Change > 0.005)
        {
            column.Children.Add(Ux.Text(t.Change + ": " + d.Money(done.Change), "Garvora.Text.Body", bold: true));
        }

        if (!string.IsNullOrEmpty(done.ReceiptNumber))
        {
            column.Children.Add(Ux.Caption(t.ReceiptNumberLabel + " " + done.ReceiptNumber));
        }

        body.Content = Ux.Group("pos-folio-settle-done", column, title);
        // The summary footer offers only the button that closes the sheet.
        footer.Content = PosSheet.Actions(Ux.Button(t.NextGuest, Ux.Id("pos-folio-settle-next"), close, ButtonKind.Primary, true));
    }
}
