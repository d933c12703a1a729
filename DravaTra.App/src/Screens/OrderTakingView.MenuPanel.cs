/*
 * Builds the single row of menu panel blocks (the search box and the clock) that
 * TakingMenuPanel.Row lists for the current view. The search holder, hint text, magnifier and
 * clock are created once and kept in fields, so each rebuild detaches them from their old parent
 * and places them in a fresh grid. TrackAdded compares line snapshots to record the most recently
 * added item. UpdateSearchHint then turns that record and the current query into hint text. The
 * hint timer and clock timer keep their texts current, and each stops when its element unloads.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

/// <summary>The categories panel blocks (search, clock…), together in one
/// row under a `menuBlocks` placement.</summary>
public sealed partial class OrderTakingView
{
    /// <summary>Panel blocks placed in `menuBlocks` (layout's
    /// `menuPanelBlocks`, override's positioned before sections). Any
    /// order, a block nested once. Search fills the row, the others sit at
    /// their text.</summary>
    private UIElement? MenuPanelRow()
    {
        // An empty block list returns null, so the caller places no row at all.
        var blocks = TakingMenuPanel.Row(_ui.View, Scr);
        if (blocks.Count == 0) return null;
        var grid = new Grid { Margin = new Thickness(0, 0, 6, 6) };
        AutomationProperties.SetAutomationId(grid, "pos-menu-panel-row");
        var col = 0;
        // Each block takes its own column, and unknown ids are skipped without adding one. Search
        // takes two columns: a star column for the box, then an auto column for its hint. For
        // example, ["clock","search"] gives the clock in column 0, the search box in column 1 and
        // the hint in column 2.
        foreach (var block in blocks)
        {
            UIElement box;
            if (block == "search")
            {
                // The caret position is saved before the holder is moved, because detaching it
                // from its parent can drop keyboard focus.
                if (_search.IsKeyboardFocused) _searchRefocus = _search.CaretIndex;
                var holder = SearchBox;
                (holder.Parent as Panel)?.Children.Remove(holder);
                holder.HorizontalAlignment = HorizontalAlignment.Stretch;
                holder.VerticalAlignment = VerticalAlignment.Center;
                holder.Margin = new Thickness(0);
                SetSearchPlaceholder();
                SearchLupa(holder);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(holder, col++);
                grid.Children.Add(holder);
                // The hint becomes this block's box and is placed by the shared code below, in the
                // auto column after the search box.
                box = SearchHintBlock(grid);
            }
            else if (block == "clock")
            {
                box = ClockBlock();
            }
            else
            {
                continue;
            }

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Only boxes after the first column get an 8px left gap, and their other margins are
            // kept.
            if (box is FrameworkElement block2 && col > 0)
                block2.Margin = new Thickness(8, block2.Margin.Top, block2.Margin.Right, block2.Margin.Bottom);
            Grid.SetColumn(box, col++);
            grid.Children.Add(box);
        }

        // Without search there is no star column to fill, so the row hugs the left edge instead of
        // stretching.
        if (!blocks.Contains("search"))
            grid.HorizontalAlignment = HorizontalAlignment.Left;
        // Line snapshots are updated first, so the deferred hint sees any newly added item.
        TrackAdded();
        // Background priority delays the hint until the new row has been laid out.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, UpdateSearchHint);
        return grid;
    }

    /// <summary>Search placeholder to the locale's orderTakingMenu texts; tooltip is the hotkey (HOT-INV-19).</summary>
    private void SetSearchPlaceholder()
    {
        var text = TakingMenuPanel.Placeholder(Session.Locale, _ui.Location?.BusinessType, _ui.View);
        // An unchanged text returns early, which avoids resetting the automation name and tooltip
        // on every rebuild.
        if (PosVisual.GetPlaceholder(_search) == text) return;
        PosVisual.SetPlaceholder(_search, text);
        AutomationProperties.SetName(_search, text);
        _search.ToolTip = PosHotkeys.Titled(text, PosHotkey.FocusSearch);
    }

    /// <summary>Magnifier as real overlay, 28px textbox padding.</summary>
    private void SearchLupa(Grid box)
    {
        // The icon stays inside the holder across rebuilds. This guard keeps the 28px padding from
        // being added again on each call.
        if (_searchLupa is not null) return;
        var lupa = Glyph("\uE721", "Pos.FontSize.Body", "Pos.TextMuted");
        lupa.HorizontalAlignment = HorizontalAlignment.Left;
        lupa.VerticalAlignment = VerticalAlignment.Center;
        lupa.Margin = new Thickness(12, 0, 0, 0);
        // Clicks pass through the icon to the textbox underneath.
        lupa.IsHitTestVisible = false;
        AutomationProperties.SetAutomationId(lupa, "pos-search-icon");
        box.Children.Add(_searchLupa = lupa);
        var pad = _search.Padding;
        _search.Padding = new Thickness(pad.Left + 28, pad.Top, pad.Right, pad.Bottom);
    }

    /// <summary>Hint line beside the search box, refreshed every second while a success hint shows.</summary>
    private TextBlock SearchHintBlock(Grid row)
    {
        if (_searchHint is null)
        {
            // The hint and its one-second timer are created once, and the timer is stopped when
            // the hint unloads.
            _searchHint = Ux.Text("", "Garvora.Text.Caption", null, wrap: false);
            _searchHint.TextTrimming = TextTrimming.CharacterEllipsis;
            _searchHint.VerticalAlignment = VerticalAlignment.Center;
            _searchHint.Visibility = Visibility.Collapsed;
            AutomationProperties.SetAutomationId(_searchHint, "pos-search-hint");
            _searchHintTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _searchHintTimer.Tick += (_, _) => UpdateSearchHint();
            _searchHint.Unloaded += (_, _) => _searchHintTimer.Stop();
        }

        // Search input navigation triggers re-evaluation. Wire in search block context.
        if (!_searchHintWired)
        {
            // The handler is attached only once, because _search outlives each row. Up and Down
            // keys change the picked candidate, so the hint is refreshed.
            _searchHintWired = true;
            _search.PreviewKeyUp += (_, e) =>
            {
                if (e.Key == Key.Up || e.Key == Key.Down) UpdateSearchHint();
            };
        }

        (_searchHint.Parent as Panel)?.Children.Remove(_searchHint);
        _searchHint.Margin = new Thickness(0);
        // The hint's width is capped at a share of the row's width, and never drops below 0.
        row.SizeChanged += (_, e) =>
            _searchHint.MaxWidth = Math.Max(0, e.NewSize.Width * TopMaxShareShort);
        return _searchHint;
    }

    /// <summary>Snapshot lines after mutation: new line keyed by sku captured as hint candidate.</summary>
    private void TrackAdded()
    {
        // The key joins the order id and draft mode, so lines are only compared within the same
        // ticket. Switching orders just resets the snapshot.
        var id = _ui.TargetOrder?.OrderId + "|" + _ui.DraftMode;
        var prior = _hintLines;
        // If the line list is the same reference, nothing has changed and there is no diff to
        // compute.
        if (prior is not null && _hintTicket == id && !ReferenceEquals(prior, _ui.Lines))
        {
            var added = TakingMenuPanel.Added(prior, _ui.Lines);
            // The timestamp lets the hint judge how recent the addition is.
            if (added is not null) _lastAdded = new(added.Value.Item1, added.Value.Item2, DateTime.Now);
        }

        _hintLines = _ui.Lines;
        _hintTicket = id;
    }

    /// <summary>Hint text comes from TakingMenuPanel, the view only sets it; the timer runs only while a success hint shows.</summary>
    private void UpdateSearchHint()
    {
        var hint = _searchHint;
        if (hint is null) return;
        var q = _search.Text;
        // A blank or whitespace-only query skips the candidate search, leaving zero candidates and
        // no pick.
        var cands = q.Trim().Length > 0 ? SearchCandidates() : [];
        var pick = cands.Count > 0 ? SearchPickItem()?.Name : null;

        var textPack = PosCatalogSearchTexts.ForLocale(Session.Locale);
        // A null result means no hint, so the text is cleared and the hint collapses.
        var h = TakingMenuPanel.SearchHint(textPack, q, cands.Count, pick, _lastAdded, DateTime.Now);
        if (h is null)
        {
            hint.Text = "";
            hint.ToolTip = null;
        }
        else
        {
            hint.Text = h.Text;
            hint.ToolTip = h.Text;
        }

        hint.Visibility = h is null ? Visibility.Collapsed : Visibility.Visible;
        if (h != null)
            hint.SetResourceReference(TextBlock.ForegroundProperty,
                h.Tone switch { TakingMenuPanel.HintTone.Success => "Pos.SuccessText", TakingMenuPanel.HintTone.Warning => "Pos.WarningText", _ => "Pos.TextMuted" });
        // The item status is the tone in lowercase, or empty when there is no hint.
        AutomationProperties.SetItemStatus(hint, h?.Tone.ToString().ToLowerInvariant() ?? "");

        var timer = _searchHintTimer;
        if (timer is null) return;
        // Only a Success hint keeps the timer running, so it is re-evaluated every second. Any
        // other tone, or no hint, stops the timer.
        if (h?.Tone == TakingMenuPanel.HintTone.Success)
        {
            if (!timer.IsEnabled) timer.Start();
        }
        else timer.Stop();
    }

    /// <summary>Digital clock, ticking on TakingMenuPanel.ClockTick while loaded.</summary>
    private UIElement ClockBlock()
    {
        // The clock is built once. It shows the time immediately and refreshes when loaded again,
        // and it ticks only while loaded.
        if (_clock is null)
        {
            _clock = Ux.Text(TakingMenuPanel.ClockText(DateTime.Now), "Garvora.Text.Caption", null, wrap: false);
            _clock.VerticalAlignment = VerticalAlignment.Center;
            AutomationProperties.SetAutomationId(_clock, "pos-clock");
            _clockTimer = new DispatcherTimer { Interval = TakingMenuPanel.ClockTick };
            _clockTimer.Tick += (_, _) => _clock.Text = TakingMenuPanel.ClockText(DateTime.Now);
            _clock.Loaded += (_, _) =>
            {
                _clock.Text = TakingMenuPanel.ClockText(DateTime.Now);
                _clockTimer.Start();
            };
            _clock.Unloaded += (_, _) => _clockTimer.Stop();
        }

        (_clock.Parent as Panel)?.Children.Remove(_clock);
        // The margin is cleared so that MenuPanelRow alone decides the spacing.
        _clock.Margin = new Thickness(0);
        return _clock;
    }
}
