using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Receipts;
using DravaTra.Service.AdScreen;
using DravaTra.Service.PrintQueue;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ---- design mode reads ----

    /// <summary>The catalog as the design sheet edits it, and whether this register chose its own view over the site's.</summary>
    internal (PosCatalogNow, bool) DesignCatalogNow()
    {
        var view = Ctl.Taking.Value.View;
        var tile = view.TileLook;
        var choice = Session.Prefs.CatalogViewChoice;
        return (new PosCatalogNow(choice.Value, view.CatalogListColumns, tile.Columns, tile.Size, tile.ShowImages, tile.ShowPrices,
            tile.NameLines), !choice.FollowsSite);
    }

    /// <summary>The geometry the design sheet edits, and whether the UI scale and the ticket side are this register's own.</summary>
    internal (PosTakingGeometry, bool, bool) DesignGeometryState() =>
        (DesignGeometryNow(), Session.Prefs.UiScaleChoice is not null, Session.Prefs.TicketSideChoice is not null);

    /// <summary>Puts the caret into a dialog's field; true when it took the focus.</summary>
    private static bool FocusInput(TextBox box)
    {
        box.Focus();
        Keyboard.Focus(box);
        box.CaretIndex = box.Text.Length;
        return box.IsKeyboardFocusWithin;
    }

    /// <summary>The price check's results for what the field holds now.</summary>
    private void FillPriceCheck(TextBox input, StackPanel results, PosPcCommandTexts t) =>
        new PriceCheck { input = input, results = results, view = this, t = t }.Refresh();

    /// <summary>The staff member's name for an id in the day's meals; the id itself when the list does not know it.</summary>
    private static string ResolveStaffName(IReadOnlyList<EmployeeEntry> staff, string id) =>
        staff.FirstOrDefault(e => e.Employee.Trim() == id.Trim())?.Name is { Length: > 0 } name ? name : id;

    // ---- print queue ----

    /// <summary>A device bridge is known to this register, so its queue can be read.</summary>
    private bool BridgeKnown => Session.Bridge.CurrentDeviceLink() is not null;

    /// <summary>One receipt waiting on the bridge: where and how long it waits, a tick to pick it for a retry, and
    /// a cancel that takes it out of the bridge's queue.</summary>
    private UIElement BridgeReceiptRow(ReceiptBridgeItem item, HashSet<string> selected, Action changed)
    {
        var t = PrintQueueTexts.ForLocale(Session.Locale);
        var minutes = Math.Max(0, (int)(DateTimeOffset.UtcNow - item.QueuedAt).TotalMinutes);
        var facts = string.Join(" · ", new[]
        {
            item.DeviceId,
            PrintQueueTexts.Fill(t.Waiting, "n", minutes.ToString(CultureInfo.CurrentCulture)),
            item.Attempts > 1 ? PrintQueueTexts.Fill(t.Attempts, "n", item.Attempts.ToString(CultureInfo.CurrentCulture)) : null,
            item.LastError,
        }.Where(s => !string.IsNullOrWhiteSpace(s)));
        var pick = new CheckBox { Content = facts, IsChecked = selected.Contains(item.OpId), VerticalContentAlignment = VerticalAlignment.Center };
        pick.Checked += (_, _) => { selected.Add(item.OpId); changed(); };
        pick.Unchecked += (_, _) => { selected.Remove(item.OpId); changed(); };
        var cancel = Ux.Button(t.CancelJob, Ux.Id("pos-print-queue-cancel-" + item.OpId), () => _ = CancelBridgeJobAsync(item.OpId, t),
            ButtonKind.Normal, true);
        return Ux.Group("pos-print-queue-job-" + item.OpId, Ux.Split(pick, cancel), facts);
    }

    private async Task CancelBridgeJobAsync(string opId, PrintQueueTexts t)
    {
        var result = await PrintJobs(false).CancelAsync(opId, Session.Life);
        Session.ShowFlash(result switch
        {
            BridgeJobCancel.Cancelled => t.Cancelled,
            BridgeJobCancel.Printing => t.CancelPrinting,
            BridgeJobCancel.Gone => t.CancelGone,
            _ => t.CancelFailed,
        });
        // The waiting count on the command follows at once.
        _pqPolledAt = DateTime.MinValue;
        QueueRender();
    }

    /// <summary>
    /// The papers of this session that did not print: each with its kind, time and reason, a retry and a dismiss,
    /// and a tick for "retry selected". A paper still waiting on the bridge offers no retry: it may yet print.
    /// </summary>
    private void FillFailedBox(StackPanel failBox, ContentControl failNote, Button retrySelected,
        IReadOnlyList<BridgePrintJob> jobs, PrintFailureLog log, HashSet<string> selected, PrintQueueTexts t)
    {
        failBox.Children.Clear();
        var items = log.Items;
        // A selection of papers no longer listed is dropped.
        selected.IntersectWith(items.Select(f => f.OpId).Concat(jobs.Select(j => j.OpId)));
        if (items.Count == 0) failBox.Children.Add(Ux.Muted(t.FailedEmpty));
        foreach (var f in items)
        {
            var waiting = jobs.Any(j => j.OpId == f.OpId);
            var head = (f.Kind switch
            {
                PrintPaperKind.Precheck => t.KindPrecheck,
                PrintPaperKind.ShiftSlip => t.KindShiftSlip,
                PrintPaperKind.ReceiptCopy => t.KindReceiptCopy,
                PrintPaperKind.Writeoff => t.KindWriteoff,
                _ => t.KindOther,
            }) + (string.IsNullOrWhiteSpace(f.Caption) ? "" : " · " + f.Caption)
              + " · " + PrintQueueTexts.Fill(t.AtTime, "time", f.At.ToLocalTime().ToString("HH:mm", CultureInfo.CurrentCulture));
            var col = Ux.Column(2, Ux.Text(head, "Garvora.Text.Body"), Ux.Caption(f.Reason));
            if (!f.RetrySafe) col.Children.Add(Ux.Caption(t.MayHavePrinted));
            var pick = new CheckBox { Content = col, IsChecked = selected.Contains(f.OpId), IsEnabled = !waiting };
            pick.Checked += (_, _) => { selected.Add(f.OpId); retrySelected.IsEnabled = selected.Count > 0; };
            pick.Unchecked += (_, _) => { selected.Remove(f.OpId); retrySelected.IsEnabled = selected.Count > 0; };
            var actions = Ux.Row(
                Ux.Button(t.Retry, Ux.Id("pos-print-queue-retry-" + f.OpId),
                    () => { selected.Clear(); selected.Add(f.OpId); _ = RetryFailedJobsAsync(selected, retrySelected, failBox, failNote, t); },
                    ButtonKind.Normal, !waiting),
                Ux.Button(t.Dismiss, Ux.Id("pos-print-queue-dismiss-" + f.OpId), () => log.Dismiss(f.OpId), ButtonKind.Quiet, true));
            failBox.Children.Add(Ux.Group("pos-print-queue-failed-" + f.OpId, Ux.Split(pick, actions), head));
        }
        retrySelected.IsEnabled = selected.Count > 0;
    }

    /// <summary>Prints the picked papers again, one after another, and says how the last one went.</summary>
    private async Task RetryFailedJobsAsync(HashSet<string> selected, Button retrySelected, StackPanel failBox,
        ContentControl failNote, PrintQueueTexts t)
    {
        if (selected.Count == 0) return;
        retrySelected.IsEnabled = false;
        var text = Session.PrecheckText();
        var printer = Session.SlipPrinter;
        string? note = null;
        foreach (var opId in selected.ToList())
        {
            var outcome = await printer.RetryAsync(opId, text, Session.Life);
            note = outcome switch
            {
                PrecheckOutcome.Queued => t.RetryQueued,
                PrecheckOutcome.Failed f => PrintQueueTexts.Fill(t.RetryFailed, "reason", f.Reason),
                _ => t.Retried,
            };
        }
        selected.Clear();
        failNote.Content = note is null ? null : Ux.Caption(note);
        FillFailedBox(failBox, failNote, retrySelected, [], Session.PrintFailures, selected, t);
        QueueRender();
    }

    // ---- ad screens ----

    /// <summary>The location's ad-screen console: the screens' state read from the cloud, then the console.</summary>
    private async Task OpenAdScreenAsync()
    {
        if ((_ui.Location ?? Session.CurrentLocation)?.Id is not { } loc) return;
        var t = AdScreenTexts.ForLocale(Session.Locale);
        if (!Session.Network.IsOnline())
        {
            Session.ShowFlash(t.Offline);
            return;
        }
        var client = new AdScreenClient(Session.StaffApi);
        // No operations: the call only reads the state.
        var (outcome, state) = await client.RunAsync(loc, AdScreenState.Empty, [], Session.Life);
        var (note, tone) = outcome switch
        {
            AdOpsOutcome.Done => ((string?)null, BannerTone.Info),
            AdOpsOutcome.Rejected { Code: "forbidden" } or AdOpsOutcome.Rejected { Status: 403 } => (t.ReadOnly, BannerTone.Warning),
            _ => (t.Unavailable, BannerTone.Error),
        };
        if (outcome is AdOpsOutcome.Rejected { Code: "forbidden" } or AdOpsOutcome.Rejected { Status: 403 }) _adForbidden = true;
        // Item names for the exclusions the screens hold.
        var items = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var item in _ui.Categories.SelectMany(c => c.Items))
            if (item.Id is { } id) items.TryAdd(id, item.Name);
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        await ShowAdConsole(host, client, loc, state, t, note, tone, items);
    }

    // ---- pay link ----

    /// <summary>
    /// The pay-link dialog of the saved bill: pick how the guest gets the link (SMS or e-mail to a contact, or a QR
    /// on screen), send it, then check or cancel it; a link already waiting shows at once.
    /// </summary>
    private async Task PayLinkAsync()
    {
        var t = PayLinkTexts;
        if (_ui.TargetOrder is not { } order)
        {
            Session.ShowFlash(t.SaveFirst);
            return;
        }
        var phone = _ui.Customer?.Phone;
        var contact = Ux.Input(Ux.Id("pos-pay-link-contact"), t.Phone, phone ?? "", maxLength: 120);
        var errorText = Toned(Ux.Caption(""), "Pos.DangerText");
        errorText.TextWrapping = TextWrapping.Wrap;
        var d = new PayLinkForm
        {
            owner = this,
            t = t,
            order = order,
            currency = Session.CurrencyOf(order.LocationId),
            channels = ["sms", "email", "qr"],
            // A known phone makes SMS the first choice; without one the QR needs no contact.
            channel = string.IsNullOrWhiteSpace(phone) ? "qr" : "sms",
            contact = contact,
            phone = phone,
            contactBox = Ux.Labeled(t.Phone, contact),
            formBox = Ux.Column(6),
            resultBox = Ux.Column(6),
            errorText = errorText,
            error = Ux.Group("pos-pay-link-error", errorText),
            current = PayLinkWaitingView(),
            opId = Money.PayLink.PosPayLink.NewOpId(),
            open = true,
        };
        contact.TextChanged += d.OnContactChanged;
        d.SetError(null);
        d.Render();
        d.dialog = new GarvoraDialog
        {
            Title = "🔗 " + t.Command,
            Content = Scrolled(Ux.Column(8, d.formBox, d.resultBox, d.error), 520),
            PrimaryText = PosAppStrings.PosPayClose,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-pay-link-close"),
        }.TestId("pos-pay-link-modal");
        var shown = GarvoraDialogs.ShowAsync(this, d.dialog);
        await shown;
        d.MarkClosed(shown);
        QueueRender();
    }
}
