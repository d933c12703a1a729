/*
 * Handles several parts of the order-taking screen: the armed-quantity chip, the hotkeys legend
 * and sheet, each ticket line's "more" tray with its line discount dialog, menu reflow on width
 * changes, and the search box. The "more" tray works through the field _lineMoreId, which holds at
 * most one open line id. LineMoreButton toggles that id and calls RenderTicket, and LineMoreTray
 * then builds the tray for that one line from the items PosLineMore.Items derives from
 * LineMoreFacts. Search typing is debounced: OnSearchInput restarts _searchTimer, while
 * FlushSearch and ApplyQuery move the box text into _query. ApplyQuery then re-renders the top
 * area, arms _searchPick and re-renders the menu.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.Comp;
using DravaTra.Scan;
using DravaTra.Service.Keypad;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>The taking main screen (core.js templates.mainView + TakingScreen.renderBase +
/// renderMenu). One long-lived surface: the order tabs strip, every banner as its own
/// managed region, then a composed body — the menu region OR a panel (ticket / held
/// holder / account) — plus the order status line, the ticket actions, and the dish
/// card / Change Qty / search overlays above it all.</summary>
public sealed partial class OrderTakingView : UserControl
{
    // armed quantity ----------------------------------------------------------------------

    private void ApplyArmedQty(TakingUi ui)
    {
        // A second call that arrives while an earlier change is still queued (_qtyApplying) does
        // nothing, so one armed quantity is not applied twice. With nothing armed there is also
        // nothing to do.
        if (_qtyApplying || _qtyArm.Pending is null) return;
        // OnLines matches the pending quantity against the current lines. A null result means no
        // line takes it yet, so the quantity stays armed for a later call.
        var hit = _qtyArm.OnLines(ui.Lines);
        if (hit is null) return;
        var (lineId, qty) = hit.Value;
        // A zero or negative quantity is dropped here without setting the guard.
        if (qty <= 0) return;
        // The guard is set before posting. The finally below clears it even if ChangeLineQty
        // throws, otherwise every later armed quantity would be blocked for good.
        _qtyApplying = true;
        // The change is posted to the dispatcher rather than run inline, so it runs after the work
        // that triggered this call has finished.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
        {
            try
            {
                Ctl.ChangeLineQty(lineId, qty);
            }
            finally
            {
                _qtyApplying = false;
            }
        });
    }

    /// <summary>
    /// Resets _shell.Hid.Session at Background priority, so the reset runs only after queued input
    /// and layout work at higher priorities.
    /// </summary>
    private void ForgetTypedCode() =>
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            _shell.Hid.Session.Reset();
        });

    private UIElement? ArmedQtyChip()
    {
        // Returns no chip when nothing is armed. Clicking the chip disarms the quantity and queues
        // a render, which drops the chip.
        if (_qtyArm.Pending is not { } qty) return null;
        var chip = Ux.Chip($"× {qty}", true, Ux.Id("pos-qty-armed"), () =>
        {
            _qtyArm.Disarm();
            QueueRender();
        });
        // The tooltip pairs the armed count with the Quantity hotkey hint, for example "Quantity:
        // 3 · " followed by the hint text.
        chip.ToolTip = $"{PosAppStrings.PosQuantity}: {qty} · {PosHotkeys.Hint(PosHotkey.Quantity)}";
        chip.Margin = new Thickness(10, 0, 0, 0);
        return chip;
    }

    private bool DisarmQty()
    {
        // _qtyEntry is reset on every call, even when nothing is armed. The return value reports
        // only whether an armed quantity was actually cleared.
        _qtyEntry.Reset();
        if (_qtyArm.Pending is null) return false;
        _qtyArm.Disarm();
        QueueRender();
        return true;
    }

    // hotkeys legend ----------------------------------------------------------------------

    private Button HotkeysLegendButton()
    {
        // The legend is one multi-line string passed to the button together with the click action
        // that opens the full sheet.
        var legend = HotkeysLegend();
        var b = Ux.IconButton("\uE765", legend, Ux.Id("pos-hotkeys-legend"), OpenHotkeysSheet);
        // The tooltip appears after 100 ms and stays up to 60 s, which leaves time to read a long
        // legend.
        ToolTipService.SetInitialShowDelay(b, 100);
        ToolTipService.SetShowDuration(b, 60000);
        return b;
    }

    private string HotkeyLabel(PosHotkey key)
    {
        // Maps each hotkey to its display label. Quantity and CashExact join two texts with ": ".
        // Any key not listed falls through to h.Remove.
        var h = HotkeysTexts;
        return key switch
        {
            PosHotkey.Search => PosAppStrings.PosSearch,
            PosHotkey.Receipts => PosAppStrings.PosReceiptsHistory,
            PosHotkey.Shift => PosAppStrings.PosShiftManagement,
            PosHotkey.CashExact => PosAppStrings.PosPaymentCash + ": " + PosAppStrings.CashTenderExact,
            PosHotkey.Card => PosAppStrings.PosPaymentCard,
            PosHotkey.Park => PosAppStrings.WinCmdPark,
            PosHotkey.Charge => PosAppStrings.PosCharge,
            PosHotkey.Quantity => PosAppStrings.PosQuantity + ": " + h.Quantity,
            PosHotkey.StepUp => h.StepUp,
            PosHotkey.StepDown => h.StepDown,
            _ => h.Remove,
        };
    }

    /// <summary>
    /// Produces one line per row in the form "keys — label".
    /// </summary>
    private string HotkeysLegend() =>
        string.Join("\n", LegendRows().Select(r => r.Keys + " — " + r.Label));

    /// <summary>
    /// The general hotkey rows come first, labelled through HotkeyLabel, followed by the ticket
    /// rows.
    /// </summary>
    private IReadOnlyList<(string Keys, string Label)> LegendRows() =>
        [.. PosHotkeys.LegendRows(HotkeyLabel, HotkeysTexts), .. PosHotkeys.TicketLegendRows(HotkeysTexts)];

    private void OpenHotkeysSheet()
    {
        // Nothing opens while another sheet is already showing.
        if (_shell.HasSheets) return;
        // Lists the stored keypad bindings that PosKeypad.Runs accepts. Each binding is paired
        // with its trigger label and its action text, falling back to the raw ActionId when
        // Kp.Action gives null or an empty string.
        var keys = KeypadStore.Load()
            .Where(PosKeypad.Runs)
            .Select(b => (PosKeypad.Label(b.Trigger),
                Kp.Action(b.ActionId) is { Length: > 0 } action ? action : b.ActionId))
            .ToList();
        var sheet = new PosHotkeysSheet(_shell, HotkeysTexts, LegendRows(), keys, Kp.Title);
        _shell.Open(sheet, "pos-hotkeys-sheet", SheetPlacement.Center, ShortHeight);
    }

    // line actions -------------------------------------------------------------------------

    private PosLineMoreTexts LineMoreTexts => PosLineMoreTexts.ForLocale(Session.Locale);

    PosLineMoreFacts LineMoreFacts(TicketLine line)
    {
        // pickable is true while a submit is in flight or when the target order is paid, cancelled
        // or completed. In that case the discount action is withheld even when the view flag
        // allows discounts.
        var pickable = _ui.Submitting
            || _ui.TargetOrder?.Status is "paid" or "cancelled" or "completed";
        // Committed means a target order exists. DiscountAvailable needs the line's item to still
        // be in the loaded categories. Saved checks the line id against the saved lines.
        return new PosLineMoreFacts(
            Cancelled: PosLineMore.Cancelled(line),
            Committed: _ui.TargetOrder is not null,
            CanHallAdmin: Session.CanHallAdmin,
            NotesAllowed: LineNotesOn && LineShows(TicketLinesLook, "note"),
            DiscountAllowed: PosTicketWeb.Flag(_ui.View, "showDiscounts") && !pickable,
            DiscountAvailable: ScanGatesBuilder.MenuItemOf(_ui.Categories, line.ItemId) is not null,
            Held: line.Held,
            Saved: _ui.SavedLines.Any(l => l.LineId == line.LineId),
            HasDiscount: line.LineDiscount is not null);
    }

    string LineMoreShape(TicketLine line)
    {
        // Companion lines contribute nothing. Otherwise the string encodes whether the tray is
        // open and which items it has. An open line offering Note and Discount gives
        // "|more:oNote,Discount:" followed by its workflow status, and a line offering no items
        // gives "|more:-".
        if (line.IsCompanion) return "";
        var items = PosLineMore.Items(LineMoreFacts(line));
        return items.Count == 0
            ? "|more:-"
            : "|more:" + (_lineMoreId == line.LineId ? "o" : "c")
                + string.Join(",", items) + ":" + line.WorkflowStatus;
    }

    private Button? LineMoreButton(TicketLine line)
    {
        // No button for companion lines, or when PosLineMore.Shown rejects the facts.
        if (line.IsCompanion || !PosLineMore.Shown(LineMoreFacts(line))) return null;
        var open = _lineMoreId == line.LineId;
        var id = line.LineId;
        var name = LineMoreTexts.More + ": " + line.Name;
        // A click selects the line and toggles _lineMoreId. Clicking the open line closes its
        // tray, and clicking another line moves the single open tray there.
        var b = Ux.Button("⋯", Ux.Id("pos-line-workflow-toggle-" + line.LineId), () =>
        {
            _selectedLineId = id;
            _lineMoreId = _lineMoreId == id ? null : id;
            RenderTicket();
        }, open ? ButtonKind.Primary : ButtonKind.Quiet);
        b.ToolTip = name;   // the sole meaning of the ⋯ — read on hover/focus
        AutomationProperties.SetName(b, name);
        // Assistive tools read the tray state as "expanded" or "collapsed", matching the Primary
        // or Quiet button style.
        AutomationProperties.SetItemStatus(b, open ? "expanded" : "collapsed");
        b.Padding = new Thickness(0);
        // The minimum sizes follow the "Pos.Size.Target" resource, so a resource change resizes
        // the button.
        b.SetResourceReference(MinWidthProperty, "Pos.Size.Target");
        b.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
        b.VerticalAlignment = VerticalAlignment.Center;   // level with the price + remove-line
        b.Margin = new Thickness(0, 0, 4, 0);
        return b;
    }

    private UIElement? LineMoreTray(TicketLine line)
    {
        // A tray appears only for the line whose id is in _lineMoreId, and never for companion
        // lines. An empty item list also gives no tray.
        if (_lineMoreId != line.LineId || line.IsCompanion) return null;
        var items = PosLineMore.Items(LineMoreFacts(line));
        if (items.Count == 0) return null;
        var t = LineMoreTexts;
        var id = line.LineId;
        var col = Ux.Column(6);
        // Each item adds one control, in the order PosLineMore.Items returns them.
        foreach (var it in items) switch (it)
        {
            case PosLineMoreItem.ItemInfo:
                col.Children.Add(Ux.Button("ⓘ " + t.ItemInfo, Ux.Id("pos-line-item-info-" + line.LineId), () =>
                {
                    // The item is looked up again at click time. If it has left the catalog, the
                    // click does nothing.
                    var item = ScanGatesBuilder.MenuItemOf(_ui.Categories, line.ItemId);
                    if (item is not null) OpenDishCard(item);
                }));
                break;
            case PosLineMoreItem.PrepAhead:
                var prep = Ux.Button(t.PrepAhead, Ux.Id("pos-line-prep-" + line.LineId),
                    () => LineMoreRunAsync(Ctl.PrepAheadLineAsync(id), t.PrepAheadSent));
                prep.ToolTip = t.PrepAheadHint;
                col.Children.Add(prep);
                break;
            case PosLineMoreItem.Workflow:
                var state = PosLineMore.Status(line);
                var row = new WrapPanel();
                var label = Toned(Ux.Caption(PosLineMore.StateLabel(t, state)), "Pos.InfoText");
                label.VerticalAlignment = VerticalAlignment.Center;
                label.Margin = new Thickness(0, 0, 8, 6);
                AutomationProperties.SetAutomationId(label, "pos-line-wf-state-" + line.LineId);
                row.Children.Add(label);
                // The offered transitions depend on the current state and on whether the service
                // mode is dine-in. Style "danger" maps to Danger, "primary" to Primary, and any
                // other style to Normal. Transitions flash nothing on success.
                foreach (var tr in PosLineMore.Transitions(state, ServiceMode == PosServiceMode.DineIn))
                {
                    var to = tr.To;
                    var btn = Ux.Button(
                        PosLineMore.ActionLabel(t, tr.LabelKey),
                        Ux.Id("pos-line-wf-" + to + "-" + line.LineId),
                        () => LineMoreRunAsync(Ctl.TransitionLineAsync(id, to), null),
                        tr.Style == "danger" ? ButtonKind.Danger : tr.Style == "primary" ? ButtonKind.Primary : ButtonKind.Normal);
                    btn.Margin = new Thickness(0, 0, 6, 6);
                    row.Children.Add(btn);
                }
                col.Children.Add(Ux.Group("pos-line-wf-row-" + line.LineId, row));
                break;
            case PosLineMoreItem.Discount:
                col.Children.Add(Ux.Button(t.LineDiscountButton, Ux.Id("pos-line-discount-btn-" + line.LineId), () => OpenLineDiscountAsync(id)));
                break;
            case PosLineMoreItem.RemoveDiscount:
                // Removing the discount sends a null rule with no approval.
                col.Children.Add(Ux.Button(t.RemoveLineDiscount, Ux.Id("pos-line-discount-remove-" + line.LineId), () => LineDiscountSetAsync(id, null, null), ButtonKind.Quiet));
                break;
            case PosLineMoreItem.Note:
                col.Children.Add(Ux.Button("✎ " + t.Note, Ux.Id("pos-line-note-" + line.LineId), () => OpenLineNote(id)));
                break;
        }
        // every action sits flush left
        foreach (var child in col.Children.OfType<FrameworkElement>())
            child.HorizontalAlignment = HorizontalAlignment.Left;
        col.Margin = new Thickness(12, 4, 6, 8);
        return Ux.Group("pos-line-workflow-" + line.LineId, col, t.More);
    }

    // line action runs & line discount ------------------------------------------------------

    private async Task LineMoreRunAsync(Task<bool> run, string? done)
    {
        // A false result from the controller flashes the save error. A true result flashes done
        // only when a text was passed in.
        if (!await run) Session.ShowFlash(LineMoreTexts.SaveError);
        else if (done is not null) Session.ShowFlash(done);
    }

    private async Task LineDiscountSetAsync(string lineId, System.Text.Json.Nodes.JsonObject? rule, ReceiptApproval? approval)
    {
        // Only failures are reported here. On success nothing is flashed.
        var res = await Ctl.SetLineCompAsync(lineId, rule, approval);
        if (!res.Ok) CompFlash(res, CompTexts.CompDone);
    }

    /// <summary>The line discount sheet — a type toggle, presets of THIS line's gross and
    /// a free value, built on the shared PosLineMore helpers, so the discount lands with
    /// its kitchen tickets.</summary>
    private async Task OpenLineDiscountAsync(string lineId)
    {
        // The line is looked up by id in the current lines. If it is gone, no dialog opens.
        var line = _ui.Lines.FirstOrDefault(l => l.LineId == lineId);
        if (line is null) return;
        var st = SaleTexts;
        var t = LineMoreTexts;
        var cur = _ui.Currency;
        var sym = CurrencySymbol(cur);
        var gross = line.GrossTotal;
        // Assumes an operator is signed in, since the value is read without a check.
        var perm = Session.Operator!.Value.Permissions;
        // The dialog starts in the type of any existing discount, and the existing rule prefills
        // the value and reason.
        string type = PosLineMore.WindowType(line.LineDiscount);
        JsonObject? existing = line.LineDiscount;
        Garvora.UI.Controls.GarvoraDialog? dlg = null;
        var typeRow = new ContentControl();
        var presetRow = new ContentControl();
        // In pct mode the value starts as the existing "pct" clamped to 0–100, so 150 shows as
        // 100; with no existing "pct" it starts at 10. In amount mode an existing discount shows
        // its amount to the currency's decimals, otherwise the field starts empty.
        var value = Ux.Input(Ux.Id("pos-line-discount-value"), st.Discount,
            type == "pct" ? PosNumpad.NumberText(PosNumpad.Clamp(existing?["pct"]?.GetValue<double>() ?? 10, 0, 100), 0)
                : existing is not null ? PosNumpad.NumberText(line.LineDiscountAmount, Garvora.Orders.Bill.BillMoney.Exponent(cur))
                : "", false, true, 10);
        var preview = Ux.Text("", "Garvora.Text.Body", null, true, true);
        var overLimit = new ContentControl();
        var reasonRow = new ContentControl();
        var reasonInput = Ux.Input(Ux.Id("pos-line-discount-reason"), st.DiscountReason,
            existing?["reason"]?.GetValue<string>() ?? "", false, false, 120);

        // The live state: a caption preview of the effective amount + the pick.
        void Update()
        {
            // In pct mode unparsable text counts as 0, and the number is clamped to 0–100 before
            // building the rule whose effect on gross is previewed. For example, "abc" gives 0 and
            // "150" gives 100.
            if (type == "pct")
            {
                var p = PosNumpad.Clamp(double.TryParse(value.Text, out var v) ? v : 0, 0, 100);
                var pick = PosLineMore.PctRule(p)!;
                preview.Text = PosLineMore.Preview(line.Name,
                    PosLineMore.Damage(pick, gross), gross, sym);
            }
            else
            {
                // In amount mode the value is clamped to 0..PosMath.AmountMax and trimmed to the
                // currency's decimals. A zero or unparsable value clears the preview.
                var v = double.TryParse(value.Text, out var n)
                    ? PosNumpad.StripDecimals(PosNumpad.Clamp(n, 0, Money.PosMath.AmountMax), Garvora.Orders.Bill.BillMoney.Exponent(cur)) : 0;
                preview.Text = v == 0 ? "" : PosLineMore.Preview(line.Name, v, gross, sym);
            }
            // The over-limit hint gets the clamped percentage in pct mode and null in amount mode.
            overLimit.Content = PosLineMore.OverLimitHint(perm, t, type == "pct"
                ? PosNumpad.Clamp(double.TryParse(value.Text, out var p2) ? p2 : 0, 0, 100) : null);
            reasonRow.Visibility = PosLineMore.RequireReason(perm) ? Visibility.Visible : Visibility.Collapsed;
            // Apply is enabled unless the permissions require a reason and the reason is blank
            // after trimming. dlg is null on any call made before the dialog exists.
            if (dlg is not null) dlg.IsPrimaryEnabled = !PosLineMore.RequireReason(perm) || reasonInput.Text.Trim().Length > 0;
        }
        void Retype(string to)
        {
            // Switching type resets the value to "10" for pct and empty for amount, then rebuilds
            // the chips.
            type = to;
            value.Text = to == "pct" ? "10" : "";
            Paint();
        }
        void Paint()
        {
            // The type chips are rebuilt on each paint so the checked chip follows the type.
            typeRow.Content = Ux.Chips("pos-line-discount-type", new[]
            {
                new Choice<string>("pct", t.Percent, Check: type == "pct"),
                new Choice<string>("amount", t.Amount, Check: type == "amount"),
            }, c => Retype(c.Value));
            // the presets of the chosen type — a percentage or an amount off
            var pres = PosLineMore.Presets(type, gross);
            // Presets depend on the type and the line gross. An empty preset list leaves the row
            // without content. Picking a preset writes the formatted value and refreshes the
            // preview.
            presetRow.Content = pres.Count == 0 ? null : Ux.Chips("pos-line-discount-presets", pres
                .Select(p => new Choice<double>(p.Value,
                    type == "pct" ? PosMoney.FormatPlain(p.Value) + "%" : PosNumpad.NumberText(p.Value, Garvora.Orders.Bill.BillMoney.Exponent(cur)))).ToList(),
                c => { value.Text = type == "pct" ? PosMoney.FormatPlain(c.Value) : PosNumpad.NumberText(c.Value, Garvora.Orders.Bill.BillMoney.Exponent(cur)); Update(); });
            // Refreshes the preview after the rows are rebuilt, so it matches the current type and
            // value.
            Update();
        }
        var rows = Ux.Column(6);
        rows.Children.Add(Ux.Caption(line.Name + " · " + Ux.Price(gross, cur)));
        rows.Children.Add(typeRow);
        rows.Children.Add(presetRow);
        rows.Children.Add(value);
        rows.Children.Add(Ux.Group("pos-line-discount-preview", preview));
        rows.Children.Add(overLimit);
        rows.Children.Add(reasonRow);
        // The reason row gets its content once here. Its visibility is then set by Update.
        reasonRow.Content = Ux.Labeled(st.DiscountReason, reasonInput);
        dlg = new Garvora.UI.Controls.GarvoraDialog
        {
            Title = t.LineDiscountTitle, Content = rows,
            PrimaryText = st.ApplyLabel, SecondaryText = st.Cancel,
            PrimaryTestId = Ux.Id("pos-line-discount-apply"), SecondaryTestId = Ux.Id("pos-line-discount-cancel"),
        }.TestId("pos-line-discount-sheet");
        // The handlers are attached only after dlg is assigned, so every Update they trigger can
        // toggle the primary button.
        value.TextChanged += (_, _) => Update();
        reasonInput.TextChanged += (_, _) => Update();
        // Fills the type and preset rows before the dialog is shown.
        Paint();
        if (!await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, dlg)) return;   // Cancel / Esc
        // The final rule is built from the same parsing: pct is clamped to 0–100, while amount
        // passes the raw parse, or 0, together with gross to AmountRule. A null pick applies
        // nothing.
        var picked = type == "pct"
            ? PosLineMore.PctRule(PosNumpad.Clamp(double.TryParse(value.Text, out var p3) ? p3 : 0, 0, 100))
            : PosLineMore.AmountRule(double.TryParse(value.Text, out var v3) ? v3 : 0, gross);
        if (picked is null) return;
        var reason = (reasonInput.Text ?? "").Trim();
        ReceiptApproval? approval = null;
        var detail = PosLineMore.Detail(line.Name, picked, sym);
        // When the permissions and the discount's size against gross need approval, an approval is
        // requested first. If none is granted (null), the dialog stops before any change.
        if (PosLineMore.NeedsApproval(perm, picked, gross))
        {
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Discount, detail));
            if (approval is null) return;
        }
        var rule = PosLineMore.Rule(picked);
        // A reason is stored on the rule only when it is non-empty after trimming.
        if (rule is not null && reason.Length > 0) rule["reason"] = reason;
        var res = await Ctl.SetLineCompAsync(lineId, rule, approval);
        // A failed change flashes and returns, so no manual_discount risk is recorded. On success
        // the risk is recorded only when a location is set, with the order number included only
        // when it is above 0.
        if (!res.Ok) { CompFlash(res, CompTexts.CompDone); return; }
        // The same manual alert a sale discount raises (core.js manual_discount).
        if (_ui.Location is { } loc)
            Ctl.RecordRisk("manual_discount", loc.Id, PosLineMore.Damage(picked, gross), detail,
                _ui.TargetOrder?.OrderId,
                _ui.TargetOrder is { OrderNumber: > 0 } o ? o.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) : null, null, approval);
    }


    /// <summary>
    /// The list column count comes from the width, the configured catalog list columns and _tileK.
    /// </summary>
    private int ListColumnsFor(double width) =>
        PosCatalogLook.ListColumnsFor(width, _ui.View.CatalogListColumns, _tileK);
    private PosTileLook Look => _ui.View.TileLook;

    /// <summary>The menu canvas's own width: the canvas width minus its padding (24) and
    /// the scrollbar allowance, so the panels are drawn to the width they really get.
    /// Unmeasured → 0 (caller clamps the floor).</summary>
    private double MenuGridWidth =>
        Math.Max(0, _menu.ActualWidth - 24 - MenuScrollBarAllowance);

    /// <summary>SizeChanged of the menu canvas: a Responsive look, or a LIST (the columns
    /// scale with the width), re-flows when the measured panel width moves.</summary>
    void OnMenuWidth()
    {
        // A tile look with Columns above 0 always re-renders. A list re-renders unless it is fixed
        // at one column, since then there is nothing to reflow.
        if (Look.Columns > 0 && Layout == PosLayout.Tiles) { RenderMenu(); return; }
        if (Layout == PosLayout.List && _ui.View.CatalogListColumns != 1) RenderMenu();
    }

    // search (core.js searchFn / applySearch) -------------------------------------------

    private void ToggleSearch()
    {
        // Closing search empties the box text. Opening it also moves focus into the box.
        _searchOpen = !_searchOpen;
        if (!_searchOpen) _search.Text = "";
        RenderTop();
        if (_searchOpen) FocusSearch();
    }

    /// <summary>Open search but KEEP focus where it is — a pinned bar already has it.
    /// The screen must show search at all.</summary>
    private void OpenSearch()
    {
        // Does nothing on screens without search. The top area is re-rendered only when search is
        // neither open nor pinned, but focus moves to the box in every case.
        if (!Scr.Shows("search")) return;
        if (!_searchOpen && !SearchPinned) { _searchOpen = true; RenderTop(); }
        FocusSearch();
    }

    /// <summary>
    /// Focus is posted at Input priority, so it runs after the current work, such as a RenderTop
    /// call, has finished.
    /// </summary>
    private void FocusSearch() =>
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
        {
            _search.Focus();
            _search.SelectAll();   // the next typed character replaces a prior query
        });

    private void OnSearchInput()
    {
        // Each change restarts the debounce timer. Blank or whitespace text applies "" at once, so
        // clearing the query shows immediately.
        _searchTimer.Stop();
        if (string.IsNullOrWhiteSpace(_search.Text)) ApplyQuery("");
        else _searchTimer.Start();   // the pause before the dropdown/menu re-render
    }

    /// <summary>Applies a query (core.js searchFn.applyQ): a new query re-renders the banner,
    /// arms the first match and re-renders the menu behind it.</summary>
    private void ApplyQuery(string q)
    {
        // A repeated query re-renders nothing.
        if (q == _query) return;
        _query = q;
        RenderTop();
        // core.js autoPickFirstMatch: the first candidate is armed when the new query resolves.
        _searchPick = SearchActive ? SearchCandidates().FirstOrDefault()?.Id : null;
        RenderMenu();
    }

    /// <summary>
    /// A query of only spaces counts as no search.
    /// </summary>
    private bool SearchActive => _query.Trim().Length > 0;

    /// <summary>Pending debounced typing must reach _query BEFORE anything that depends
    /// on it (adding a line, Enter, dropdown open).</summary>
    private void FlushSearch()
    {
        // When the box already matches _query, nothing is pending. Otherwise the timer is stopped
        // so the same text is not applied a second time when it fires.
        if (_search.Text == _query) return;
        _searchTimer.Stop();
        ApplyQuery(_search.Text);
    }

    /// <summary>The pinned search box with a clear button inside its right edge.
    /// The button floats; the 36px right padding merely keeps the text clear underneath,
    /// so the box keeps its own height and nothing is clipped.</summary>
    private Grid SearchBox
    {
        get
        {
            // The box is built once and cached, so the TextChanged and Loaded handlers below are
            // attached only once.
            if (_searchBox is not null) return _searchBox;

            var clear = Ux.IconButton("\uE711", PosAppStrings.PosCancel,
                Ux.Id("pos-search-clear"), () =>
                {
                    _search.Text = "";
                    FocusSearch();
                });
            clear.SetResourceReference(MinWidthProperty, "Pos.Size.Chip");
            clear.SetResourceReference(MinHeightProperty, "Pos.Size.Chip");
            clear.HorizontalAlignment = HorizontalAlignment.Right;
            clear.VerticalAlignment = VerticalAlignment.Center;
            clear.Margin = new Thickness(0, 0, 4, 0);
            clear.IsTabStop = false;
            // Hidden rather than Collapsed keeps the button's slot in the layout. The initial
            // state follows the current text.
            clear.Visibility = string.IsNullOrEmpty(_search.Text) ? Visibility.Hidden : Visibility.Visible;
            _search.TextChanged += (_, _) =>
                clear.Visibility = string.IsNullOrEmpty(_search.Text) ? Visibility.Hidden : Visibility.Visible;

            _search.Loaded += (_, _) =>
            {
                // _searchPadded makes the padding grow only once, even if Loaded fires again.
                if (_searchPadded) return;
                _searchPadded = true;
                var p = _search.Padding;   // reserve the strip the clear occupies
                // Only the right padding grows, by 36, and the other sides keep their values.
                _search.Padding = new Thickness(p.Left, p.Top, p.Right + 36, p.Bottom);
            };

            // Both controls share the Grid's single cell, so the clear button overlays the right
            // edge of the text box.
            var box = new Grid();
            box.Children.Add(_search);
            box.Children.Add(clear);
            return _searchBox = box;
        }
    }

    /// <summary>Every enabled ITEM of the categories the current area shows, in place;
    /// duplicate ids collapse to the first.</summary>
    private List<CdnMenuItem> SearchCandidates() =>
        (_area?.Shown ?? System.Array.Empty<CdnCategory>())
        .SelectMany(c => c.Items).Where(i => !TakingScreen.IsDisabled(i, _ui))
        .DistinctBy(i => i.Id).ToList();
}
