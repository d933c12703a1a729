/*
 * Editing and dialog state for the order-taking screen: a ★ quick-menu tab editor, a sticky
 * variant picker, web-link rows, complimentary reason chips, an equal-split payment window and
 * kitchen-pause state. Most of these classes redraw by clearing their panels and rebuilding them
 * from their own fields, and their click handlers change those fields and call the redraw again.
 * The quick-menu editor writes its tabs back through the owner view only when its version has
 * moved past the last saved one. The equal-split window listens to the payment state, moves
 * updates onto the dispatcher thread, and either refreshes its texts or closes itself to be laid
 * out again.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.QuickMenu;
using DravaTra.Service.Training;
using DravaTra.Service.WebLinks;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>The ★ 1–5 edit: tab chips, pinned tiles and the item list, written back one save at a time.</summary>
    private sealed partial class QuickMenuWriter
    {
        /// <summary>
        /// Rebuilds the tab chips, the pinned-tile list and the item list from tabs, active and
        /// query, so it can be called again after any change. Each panel is cleared first because
        /// chip clicks call Draw again.
        /// </summary>
        public void Draw()
        {
            tabRow.Children.Clear();
            for (var i = 0; i < tabs.Count; i++)
            {
                // A for-loop variable is shared by every closure in the loop, so without this copy
                // every chip would set active to tabs.Count.
                var n = i;
                // For example, the first tab holding 5 entries is labelled "★1 · 5/24".
                var chip = Ux.Chip($"★{i + 1} · {tabs[i].Count}/24", active == i,
                    Ux.Id($"pos-qm-tab-{i}"), () =>
                    {
                        active = n;
                        Draw();
                    });
                chip.Margin = new Thickness(0, 0, 8, 8);
                tabRow.Children.Add(chip);
            }

            // Worked out once, this flag drives both the warning banner and, further down, the
            // disabling of unpicked items.
            var full = PosQuickMenuTabs.Full(tabs, active);
            hint.Content = full ? Ux.Banner(t.QmMaxReached, BannerTone.Warning, Ux.Id("pos-qm-full-hint")) : null;

            tilesBox.Children.Clear();
            tilesBox.Children.Add(Ux.Section("★ " + qt.PickerTitle));
            tilesBox.Children.Add(Ux.Caption(qt.PickerHint));
            // Only the tab entries that PosQuickTiles.IdOf recognises appear here as pinned tiles;
            // the item list below checks every entry of the tab against product ids.
            var pinned = tabs[active].Where(r => PosQuickTiles.IdOf(r) is not null).ToList();
            if (pinned.Count == 0)
            {
                var empty = Ux.Muted(qt.PickerEmpty);
                AutomationProperties.SetAutomationId(empty, Ux.Id("pos-qm-quick-tiles-empty"));
                tilesBox.Children.Add(empty);
            }

            foreach (var raw in pinned)
            {
                var tileId = PosQuickTiles.IdOf(raw)!;
                // A tile id missing from the dictionary is still listed, titled with its raw id
                // and given the PickerMissing caption, so it can still be removed.
                var tile = tiles.GetValueOrDefault(tileId);
                var item = tile is null ? null : owner.Ctl.MenuItem(tile.ItemId);
                var title = tile is null ? tileId : PosQuickTiles.Title(tile, item?.Name ?? tile.ItemId, owner.Ctl.QuickTileNames);
                if (tile is not null && tile.Quantity > 1)
                {
                    // For example, a tile with quantity 3 gets " ×3" appended to its title.
                    title += " ×" + tile.Quantity.ToString(CultureInfo.CurrentCulture);
                }

                // item is null when the tile or its menu item cannot be found, and the missing
                // caption then takes the place of the tile summary.
                var sub = item is null ? qt.PickerMissing : tile?.Summary;
                var lines = Ux.Column(2, Ux.Text(title, "Garvora.Text.Body", null, true, true));
                if (!string.IsNullOrEmpty(sub))
                {
                    lines.Children.Add(Ux.Caption(sub));
                }

                // Remove is given the raw entry, not the tile id, so the entry is matched exactly
                // as it is stored in the tab.
                var row = Ux.Split(lines, Ux.Button(qt.PickerRemove, Ux.Id($"pos-qm-quick-tile-remove-{tileId}"),
                    () => ApplyTabs(PosQuickMenuTabs.Remove(tabs, active, raw))));
                tilesBox.Children.Add(Ux.Group(Ux.Id($"pos-qm-quick-tile-{tileId}"), row));
            }

            list.Children.Clear();
            var pinnedProducts = tabs[active].ToHashSet(StringComparer.Ordinal);
            // Matching lowercases both sides and uses an ordinal substring test. An empty or
            // all-space query keeps every item.
            var q = query.Trim().ToLowerInvariant();
            var shown = false;
            foreach (var cat in owner._ui.Categories)
            {
                // Categories with no matching item are skipped entirely, heading included.
                var items = cat.Items.Where(i => q.Length == 0 || i.Name.ToLowerInvariant().Contains(q, StringComparison.Ordinal)).ToList();
                if (items.Count == 0)
                {
                    continue;
                }

                shown = true;
                list.Children.Add(Ux.Section(cat.Name));
                foreach (var i in items)
                {
                    var picked = pinnedProducts.Contains(i.Id);
                    var chip = Ux.ListItem($"{(picked ? "☑" : "☐")} {i.Name}", Ux.Id($"pos-qm-item-{i.Id}"),
                        () =>
                        {
                            // A null result from Toggle leaves the tabs untouched and nothing is
                            // applied.
                            var next = PosQuickMenuTabs.Toggle(tabs, active, i.Id);
                            if (next is not null)
                            {
                                ApplyTabs(next);
                            }
                        }, picked);
                    // When the tab is full, only items already picked stay clickable, so they can
                    // still be unpicked while nothing new can be added.
                    chip.IsEnabled = picked || !full;
                    list.Children.Add(chip);
                }
            }

            // shown stays false when no category had a match, and a single "nothing found" line is
            // shown instead.
            if (!shown)
            {
                list.Children.Add(Ux.Muted(t.NothingFound));
            }
        }

        /// <summary>
        /// Skips the save when version equals saved. saved is set before the await, so a second
        /// call made during the write with the same version returns at once.
        /// </summary>
        private async Task WriteAsync()
        {
            var version = this.version;
            if (version == saved)
            {
                return;
            }

            saved = version;
            // The lambda captures this list reference, so a later ApplyTabs that replaces tabs
            // does not change what this write sends.
            var snapshot = tabs;
            var result = await owner.WriteQuickMenuAsync((_, _) => new QuickMenuEdit(snapshot, null, null, null));
            // On any result other than Saved, only a flash message is shown.
            if (result.Kind != QuickMenuSaveKind.Saved)
            {
                owner.Session.ShowFlash(t.TileOrderSaveError);
            }
        }

        private void OnQueryChanged(object s, TextChangedEventArgs e)
        {
            query = search.Text;
            Draw();
        }
    }

    /// <summary>The sticky variant picker's selection; chips highlight by key.</summary>
    private sealed class StickyPickerSelection
    {
        public IReadOnlyList<PosStickyChoice> choices;

        public List<PosStickyChoice> extra;

        public IReadOnlyList<PosStickyChoice> picked;

        public WrapPanel chips;

        public UserControl chipsBox;

        public TextBlock none;

        public GarvoraDialog dialog;

        public TextBox custom;

        /// <summary>
        /// The options are the base choices first, then extra and picked entries whose Key is not
        /// already listed, so each key appears once.
        /// </summary>
        public void Draw()
        {
            var options = choices.ToList();
            foreach (var c in extra.Concat(picked))
            {
                if (options.All(x => x.Key != c.Key))
                {
                    options.Add(c);
                }
            }

            chips.Children.Clear();
            foreach (var c in options)
            {
                var active = picked.Any(x => x.Key == c.Key);
                // Spaces in the key become underscores for the automation id, so "no ice" gives
                // "pos-sticky-variant-choice-no_ice".
                var key = string.Concat(c.Key.Select(ch => ch == ' ' ? '_' : ch));
                var chip = Ux.Chip(c.Label, active, Ux.Id("pos-sticky-variant-choice-" + key),
                    () =>
                    {
                        picked = PosStickyVariant.Toggle(picked, c);
                        Draw();
                    });
                chip.Margin = new Thickness(0, 0, 8, 8);
                chips.Children.Add(chip);
            }

            // With no options, the chip area is collapsed and the none text is shown in its place.
            chipsBox.Visibility = options.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            none.Visibility = options.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (dialog is not null)
            {
                // dialog may be null. When it is set, its primary button is enabled only while at
                // least one choice is picked.
                dialog.IsPrimaryEnabled = picked.Count > 0;
            }
        }

        internal void AddCustom()
        {
            // A null result from Custom means the typed text is dropped and the box keeps its
            // text.
            var c = PosStickyVariant.Custom(custom.Text);
            if (c is null)
            {
                return;
            }

            if (extra.All(x => x.Key != c.Key))
            {
                extra.Add(c);
            }

            // Toggle is called only for a choice not yet in picked.
            if (picked.All(x => x.Key != c.Key))
            {
                picked = PosStickyVariant.Toggle(picked, c);
            }

            custom.Text = "";
            Draw();
        }

        internal void OnCustomKeyDown(object s, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Marking the key as handled stops the Enter press from being routed further once the
            // custom value has been added.
            e.Handled = true;
            AddCustom();
        }
    }

    /// <summary>The training mode being set and the callback run on a change.</summary>
    private sealed class TrainingModeScope
    {
        public PosTrainingMode mode;

        public Action changed;

        public OrderTakingView owner;
    }

    /// <summary>Web-link edit state; each row's <c>Id</c> survives a remove.</summary>
    private sealed class WebLinksWriter
    {
        public List<(string Id, string Label, string Url)> rows;

        public List<(string Id, TextBox Label, TextBox Url)> fields;

        public StackPanel linksBox;

        public WebLinksTexts t;

        // Snapshot the typed text into rows before the box is cleared, so a remove
        // or add never drops what was already entered.
        private void SnapshotRows() => rows = fields.Select(f => (f.Id, f.Label.Text, f.Url.Text)).ToList();

        /// <summary>
        /// Rebuilds fields together with the inputs, so fields always lines up one to one with rows
        /// after a draw.
        /// </summary>
        internal void DrawRows()
        {
            linksBox.Children.Clear();
            fields.Clear();
            foreach (var (id, label, url) in rows)
            {
                var labelInput = Ux.Input(Ux.Id("pos-web-links-edit-label"), t.LinkLabel, label, false, false, 40);
                var urlInput = Ux.Input(Ux.Id("pos-web-links-edit-url"), t.LinkUrl, url, false, false, 2000);
                fields.Add((id, labelInput, urlInput));
                var removeButton = Ux.Button(t.RemoveLink, Ux.Id("pos-web-links-remove"),
                    () =>
                    {
                        // Typed text lives only in the TextBoxes until it is snapshotted, so rows
                        // must be refreshed before the removal and the redraw.
                        SnapshotRows();
                        rows.RemoveAll(x => x.Id == id);
                        DrawRows();
                    }, ButtonKind.Quiet);
                linksBox.Children.Add(Ux.Group("pos-web-links-edit-row",
                    Ux.Column(4, labelInput, urlInput, removeButton)));
            }

            // At 20 rows or more, the add button is replaced by the limit caption.
            if (rows.Count >= 20)
            {
                linksBox.Children.Add(Ux.Caption(WebLinksTexts.Fill(t.LimitLinks, "n", 20.ToString(CultureInfo.CurrentCulture))));
            }
            else
            {
                linksBox.Children.Add(Ux.Button(t.AddLink, Ux.Id("pos-web-links-add"), AddRow, ButtonKind.Tonal));
            }
        }

        internal void AddRow()
        {
            SnapshotRows();
            rows.Add((PosWebLinks.NewId(), "", "https://"));
            DrawRows();
        }
    }

    /// <summary>The complimentary-item reason chips and the remove flag in the small-edit dialog.</summary>
    private sealed class ComplimentarySuggestionWriter
    {
        public string defaultReason;

        public TextBox reason;

        public ContentControl chips;

        public bool removed;

        public GarvoraDialog? dlg;

        // One chip that fills in the default reason.
        internal void DrawChips()
        {
            var row = new WrapPanel();
            // The chip shows as active when the trimmed reason text equals the default reason.
            var fill = Ux.Chip(defaultReason, reason.Text.Trim() == defaultReason,
                Ux.Id("pos-comp-item-reason-complimentary"), () =>
                {
                    reason.Text = defaultReason;
                    DrawChips();
                });
            fill.Margin = new Thickness(0, 0, 6, 6);
            row.Children.Add(fill);
            chips.Content = row;
        }

        /// <summary>
        /// Redraws on every text change so the chip's active state follows what is typed.
        /// </summary>
        internal void OnReasonChanged(object s, TextChangedEventArgs e) => DrawChips();

        internal void Remove()
        {
            removed = true;
            // removed is set before the close so it can be read once the dialog is closed; dlg may
            // be null.
            dlg?.RequestClose(true);
        }
    }

    /// <summary>Shared state of the equal-split payment window.</summary>
    private sealed class EqualSplitDialogSupport
    {
        public EqualSplitTexts t;

        public PosEqualSplitPay pay;

        public OrderTakingView owner;
    }

    // The equal-split dialog's live state.
    private sealed class EqualSplitDialog
    {
        public string action;

        public GarvoraDialog dlg;

        public bool closed;

        public bool lastShown;

        public TextBlock countText;

        public Button minus;

        public Button plus;

        public TextBlock shareText;

        public TextBlock indexText;

        public TextBlock remainingText;

        public TextBlock errorText;

        public StackPanel errorSlot;

        public UserControl error;

        public EqualSplitDialogSupport support;

        internal void Less() => MoveCount(-1);

        internal void More() => MoveCount(1);

        internal void PayByCard()
        {
            action = "card";
            dlg.RequestClose(true);
        }

        /// <summary>
        /// Does nothing once closed. A change in the Last flag cannot be shown in place, so the
        /// dialog closes with action "relayout".
        /// </summary>
        internal void Apply(EqualSplitUi ui)
        {
            if (closed)
            {
                return;
            }

            if (ui.Last != lastShown)
            {
                action = "relayout";
                dlg?.RequestClose(false);
                return;
            }

            var share = ui.Share;
            countText.Text = share.Parts.ToString(CultureInfo.CurrentCulture);
            // Minus stays off at 2 parts or at the current share index. For example, index 3 of 4
            // leaves minus on, index 3 of 3 turns it off, and 1 of 2 turns it off.
            minus.IsEnabled = share.Parts > Math.Max(2, share.Index);
            plus.IsEnabled = share.Parts < 30;
            shareText.Text = Ux.Price(Minor(share.ShareMinor), ui.Currency);
            indexText.Text = EqualSplitTexts.Fill(EqualSplitTexts.Fill(support.t.PartOf, "n", share.Index.ToString(CultureInfo.CurrentCulture)), "total",
                share.Parts.ToString(CultureInfo.CurrentCulture));
            remainingText.Text = $"{support.t.Remaining}: {Ux.Price(Minor(share.RemainingMinor), ui.Currency)}";
            errorText.Text = ui.Error ?? "";
            // The error control is added only while an error is present and only once, then taken
            // out again when the error clears.
            if (ui.Error is null)
            {
                errorSlot.Children.Clear();
            }
            else if (errorSlot.Children.Count == 0)
            {
                errorSlot.Children.Add(error);
            }
        }

        internal void MoveCount(int delta)
        {
            // Count changes are ignored after closing, and also while the pay state is null or
            // busy.
            if (closed || support.pay.State.Value is not { Busy: false } current)
            {
                return;
            }

            support.pay.Want(current.Share.Parts + delta, support.t);
        }

        internal void OnState(EqualSplitUi ui)
        {
            // Null or busy states are never shown.
            if (ui is not { Busy: false })
            {
                return;
            }

            if (support.owner.Dispatcher.CheckAccess())
            {
                Apply(ui);
                return;
            }

            // Off the UI thread, the current state is read again when the posted call runs, so an
            // update that has gone stale by then is not applied.
            _ = support.owner.Dispatcher.InvokeAsync(() =>
            {
                if (support.pay.State.Value is { Busy: false } state)
                {
                    Apply(state);
                }
            });
        }

        /// <summary>
        /// Applies the current state only when it is present and not busy.
        /// </summary>
        internal void Refresh()
        {
            if (support.pay.State.Value is { Busy: false } state)
            {
                Apply(state);
            }
        }
    }

    /// <summary>State of the kitchen-pause dialog.</summary>
    private sealed partial class KitchenPauseDialog
    {
        public bool busy;

        public string note;

        public KitchenPauseTexts t;

        public BannerTone noteTone;

        public ContentControl host;

        public OrderTakingView owner;

        public string loc;

        public int busyExtra;

        public TextBox reason;

        public GarvoraDialog dialog;
    }
}
