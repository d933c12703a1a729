using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Orders.Bill;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Service.PrintQueue;
using DravaTra.Service.QuickMenu;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : System.Windows.Controls.UserControl
{
    /// <summary>The print-queue and failed-prints part of the log panel.</summary>
    private sealed partial class PrintLogPanel
    {
        /// <summary>Refreshes the bridge print-queue section: the jobs waiting on the device bridge,
        /// each row giving its wait, the attempts made and its last failure, and a cancel for a
        /// stuck job. The waiting count comes off the same read the section renders.</summary>
        internal async Task RefreshBridgeAsync()
        {
            BridgeJobsRead read;
            // A cancelled read returns before the clear below, so the section keeps whatever it
            // last showed.
            try { read = await jobs.ListAsync(view.Session.Life); }
            catch (OperationCanceledException)
            {
                // Shutting down: nothing to draw.
                return;
            }
            // Cleared before any early return, so a banner or empty note never sits beside stale
            // job rows.
            bridgeBox.Children.Clear();
            // Set before the banners so the count always matches this read; an unreachable bridge
            // counts as zero waiting.
            view._pqWaiting = read.Reachable ? read.Jobs.Count : 0;
            if (!read.Reachable) { bridgeBox.Children.Add(Ux.Banner(t.NoBridge, BannerTone.Warning, Ux.Id("pos-print-queue-error"))); return; }
            if (read.Unsupported) { bridgeBox.Children.Add(Ux.Banner(t.OldBridge, BannerTone.Warning, Ux.Id("pos-print-queue-error"))); return; }
            if (read.Jobs.Count == 0) { bridgeBox.Children.Add(Ux.Group("pos-print-queue-empty", Ux.Muted(t.Empty))); return; }
            var now = DateTimeOffset.UtcNow;
            var rows = Ux.Column(4);
            foreach (BridgePrintJob job in read.Jobs)
            {
                var facts = new List<string> { PrintQueueTexts.Fill(t.Waiting, "n", BridgePrintJobs.WaitedMinutes(job, now).ToString(CultureInfo.CurrentCulture)) };
                if (job.Attempts > 0) facts.Add(PrintQueueTexts.Fill(t.Attempts, "n", job.Attempts.ToString(CultureInfo.CurrentCulture)));
                if (!string.IsNullOrWhiteSpace(job.LastErr)) facts.Add(job.LastErr);
                bool stuck = BridgePrintJobs.IsStuck(job, now);
                var text = Ux.Column(0,
                    Ux.Text(job.DeviceId ?? job.Role ?? job.OpId, "Garvora.Text.Body", bold: true),
                    Ux.Caption(string.Join(" · ", facts)));
                if (stuck) text.Children.Add(Toned(Ux.Caption(job.OpId), "Pos.DangerText"));
                // Only a stuck job gets a cancel button; other rows show the text alone.
                UIElement line = stuck ? Ux.Split(text, Ux.Button(t.CancelJob, Ux.Id("pos-print-queue-cancel"), () => CancelJob(job.OpId), ButtonKind.Danger)) : text;
                rows.Children.Add(Ux.Group("pos-print-queue-job", line, job.OpId));
            }
            bridgeBox.Children.Add(Ux.Group("pos-print-queue-list", rows));
        }

        /// <summary>Retries the failed prints the ids name, the whole selection leaving the list
        /// either way, then states the outcome and refreshes the bridge queue. A retry already in
        /// flight makes the press do nothing.</summary>
        internal async Task RetryAsync(IReadOnlyList<string> ids)
        {
            // An empty selection or a retry already running leaves everything untouched.
            if (retrying || ids.Count == 0) return;
            retrying = true;
            Render();
            // One receipt text is taken for the whole batch, and every id is retried against it.
            TrackedSlipPrinter slipPrinter = view.Session.SlipPrinter; PrecheckText receipt = view.Session.PrecheckText(); int fresh = 0, queued = 0; string reason = null;
            // On cancellation the finally still clears the flag and the selection, but no banner,
            // render or refresh follows.
            try
            {
                foreach (string opId in ids)
                {
                    PrecheckOutcome outcome = await slipPrinter.RetryAsync(opId, receipt, view.Session.Life);
                    switch (outcome)
                    {
                        case PrecheckOutcome.Printed:
                        case PrecheckOutcome.Fiscal: fresh++; break;
                        case PrecheckOutcome.Queued: queued++; break;
                        // Each failure overwrites the last, so the banner names only the reason of
                        // the final failed id.
                        case PrecheckOutcome.Failed failed: reason = failed.Reason; break;
                    }
                }
            }
            catch (OperationCanceledException) { return; }
            finally { retrying = false; selected.ExceptWith(ids); }
            Render();
            // Any failure outranks successes. The queued note shows only when nothing printed; for
            // example 2 printed and 1 queued gives the plain retried note.
            if (reason is not null) ShowBanner(failNote, PrintQueueTexts.Fill(t.RetryFailed, "reason", reason), BannerTone.Error, Ux.Id("pos-print-queue-failed-note"));
            else ShowBanner(failNote, queued > 0 && fresh == 0 ? t.RetryQueued : t.Retried, BannerTone.Success, Ux.Id("pos-print-queue-failed-note"));
            await RefreshBridgeAsync();
            view.QueueRender();
        }
    }

    /// <summary>The failed-prints list a render of the panel shows.</summary>
    private sealed class FailedRows
    {
        public System.Collections.Generic.IReadOnlyList<DravaTra.Service.PrintQueue.PrintFailure> items;
        public PrintLogPanel panel;
        public FailedRows() { }

        /// <summary>Whether no listed failure carries the id any more.</summary>
        internal bool IsGone(string id) => System.Linq.Enumerable.All(items, f => f.OpId != id);
    }

    /// <summary>One row of the failed-prints list: its selection toggle, retry and dismiss.</summary>
    private sealed class FailedRow
    {
        public string opId;
        public FailedRows rows;
        public FailedRow() { }

        internal void Toggle()
        {
            // Remove returns false when the id was absent, so this flips the selection either way.
            if (!rows.panel.selected.Remove(opId)) rows.panel.selected.Add(opId);
            rows.panel.Render();
        }

        /// <summary>
        /// Not awaited; a second press while one runs is dropped by the retrying check.
        /// </summary>
        internal void Retry() => _ = rows.panel.RetryAsync([opId]);

        internal void Dismiss()
        {
            rows.panel.log.Dismiss(opId);
            rows.panel.Render();
        }
    }

    /// <summary>The dialog that saves a ticket line as a quick-menu tile: a tab picker, the
    /// tile's name and quantity, and the save.</summary>
    private sealed class QuickTileSaveDialog
    {
        public System.Windows.Controls.WrapPanel tabRow;
        public DravaTra.Service.QuickMenu.PosQuickTileSaveTexts t;
        public System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<string>> tabs;
        public int tab;
        public System.Windows.Controls.ContentControl tabFull;
        public Garvora.UI.Controls.GarvoraDialog dialog;
        public bool busy;
        public System.Windows.Controls.ContentControl error;
        public System.Windows.Controls.TextBox qty;
        public OrderTakingView view;
        public Garvora.Orders.Taking.TicketLine line;
        public System.Windows.Controls.TextBox name;
        public QuickTileSaveDialog() { }

        /// <summary>Repaints the tab row: one chip per tab with its number and count, the picked
        /// one selected, a note when the picked tab is full, and the save button gated on room.</summary>
        internal void RenderTabs()
        {
            tabRow.Children.Clear();
            for (int n = 0; n < tabs.Count; n++)
            {
                // The for variable is shared across iterations, so each chip's handler needs its
                // own copy.
                int local = n;
                // Tabs show one-based; 24 is the per-tab tile cap, the same figure the full check
                // and the placement use.
                var chip = Ux.Chip(FillAll(t.TabOption, ("n", (n + 1).ToString(CultureInfo.CurrentCulture)), ("count", tabs[n].Count.ToString(CultureInfo.CurrentCulture)), ("max", 24.ToString(CultureInfo.CurrentCulture))), tab == n, Ux.Id($"pos-quick-tile-save-tab-{n}"), () => { tab = local; RenderTabs(); });
                chip.Margin = new Thickness(0, 0, 8, 8);
                tabRow.Children.Add(chip);
            }
            // A tab holding exactly 24 tiles already counts as full.
            bool full = tabs[tab].Count >= 24;
            tabFull.Content = full ? Ux.Caption(PosQuickTileSaveTexts.Fill(t.Full, "n", (tab + 1).ToString(CultureInfo.CurrentCulture))) : null;
            // The dialog may not exist yet on the first paint, so the gate is skipped then.
            if (dialog != null) dialog.IsPrimaryEnabled = !full;
        }

        /// <summary>Checks the quantity, builds the tile from the line as it stands on the ticket,
        /// and places it in the picked tab; a refusal is shown in the dialog.</summary>
        internal async Task SaveAsync()
        {
            if (busy) return;
            error.Content = null;
            // The quantity must be a whole number from 1 to 99, read in invariant culture after
            // trimming.
            if (!int.TryParse(qty.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) || count < 1 || count > 99)
            {
                error.Content = Ux.Banner(t.QtyHint, BannerTone.Error, Ux.Id("pos-quick-tile-save-error"));
                return;
            }
            // The line is looked up afresh by id; one removed from the ticket since the dialog
            // opened yields no tile.
            TicketLine current = view._ui.Lines.FirstOrDefault(l => l.LineId == line.LineId);
            string label = name.Text.Trim();
            PosQuickTile tile = current == null ? null : PosQuickTileSave.FromLine(current, view.QuickCategoryOf(current.ItemId), label, PosQuickTileSave.LabelTranslations(label, view.Session.Locale, [current.Name]), count, DateTimeOffset.UtcNow);
            if (tile == null)
            {
                error.Content = Ux.Banner(t.LineGone, BannerTone.Error, Ux.Id("pos-quick-tile-save-error"));
                return;
            }
            // Set only after validation, so early refusals never leave the dialog locked.
            busy = true;
            try
            {
                // The tab is captured at the press, so picking another tab mid-save does not move
                // the tile.
                int target = tab;
                QuickMenuSave saved = await view.WriteQuickMenuAsync((ft, tiles) =>
                {
                    PosQuickTilePlaced placed = PosQuickTileSave.Place(ft, tiles, target, tile, 24, null);
                    return placed.Ok
                        ? new QuickMenuEdit(placed.Tabs, placed.Tiles, null, placed)
                        : new QuickMenuEdit(ft, null, placed.Reason, placed);
                });
                if (saved.Kind == QuickMenuSaveKind.Saved)
                {
                    string n = (target + 1).ToString(CultureInfo.CurrentCulture);
                    // An empty label falls back to the line's name in the flash.
                    string shown = string.IsNullOrEmpty(tile.Label) ? current.Name : tile.Label;
                    view.Session.ShowFlash(FillAll(saved.Placed?.Replaced ?? false ? t.Replaced : t.Saved, ("name", shown), ("n", n)));
                    dialog?.RequestClose(true);
                    return;
                }
                string message = saved.Refused switch
                {
                    PosQuickTileSaveResult.TabFull => PosQuickTileSaveTexts.Fill(t.Full, "n", (target + 1).ToString(CultureInfo.CurrentCulture)),
                    PosQuickTileSaveResult.TotalLimit => t.Limit,
                    _ => t.SaveFailed,
                };
                error.Content = Ux.Banner(message, BannerTone.Error, Ux.Id("pos-quick-tile-save-error"));
            }
            finally { busy = false; }
        }

        /// <summary>The dialog's primary press: starts the save and keeps the dialog open.</summary>
        internal bool OnPrimary()
        {
            _ = SaveAsync();
            // False keeps the dialog open; the save closes it itself on success.
            return false;
        }
    }

    /// <summary>The quick-menu editor: its tabs, tiles and search, with tab changes saved after a
    /// short delay.</summary>
    private partial class QuickMenuEditor
    {
        public int version;
        public int saved;
        public System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<string>> tabs;
        public OrderTakingView view;
        public DravaTra.Service.QuickMenu.PosQuickMenuEditTexts t;
        public System.Windows.Controls.WrapPanel tabRow;
        public int active;
        public System.Windows.Controls.ContentControl hint;
        public System.Windows.Controls.StackPanel tilesBox;
        public DravaTra.Service.QuickMenu.PosQuickTileSaveTexts qt;
        public System.Collections.Generic.IReadOnlyDictionary<string, DravaTra.Catalog.PosQuickTile> tiles;
        public System.Windows.Controls.StackPanel list;
        public string query;
        public System.Windows.Controls.TextBox search;
        public QuickMenuEditor() { }

        /// <summary>Takes the new tab order, repaints, and schedules the delayed save for this version.</summary>
        internal void SetTabs(System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<string>> next)
        {
            var pending = new PendingTabsSave { editor = this };
            tabs = next;
            // Each change takes a new version, and the pending save carries the one it was
            // scheduled for.
            pending.v = ++version;
            RenderTabs();
            // Every change starts its own delay, so rapid changes queue several flushes, each with
            // its own version.
            Task.Delay(CategoryOrderSaveDelayMs).ContinueWith<DispatcherOperation>(pending.Flush, TaskScheduler.Default);
        }
    }
}
