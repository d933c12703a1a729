using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using DravaTra.App.Strings;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>The cash-shift sheet: day controls that read shift state from the model's snapshot
/// (never own it), and plain forms — open, pay-in/out, count-and-close — where a wrong amount is
/// a cash discrepancy: one focused confirm action per page, discrepancy only on close, money
/// parsed through the shift math parser. All strings from the dictionary. The report page
/// also prints.</summary>
public sealed class CashShiftView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosShiftModel _model;
    private readonly StackPanel _body = new();
    private Page _page;
    private string? _lastShiftId;
    private readonly TextBox _float;
    private readonly TextBox _openNote;
    private readonly TextBox _moveAmount;
    private readonly TextBox _moveReason;
    private readonly TextBox _supplier;
    private readonly TextBox _supplierDoc;
    private readonly StackPanel _supplierOptions = new();
    private string? _category;
    private string? _supplierId;
    private bool _settingSupplier;
    private bool _suppliersUnavailable;
    private int _supplierSeq;
    private bool _printSlip;
    private readonly TextBox _counted;
    private readonly TextBox _closeNote;
    private CashMovementType _moveType;
    private Action? _primary;
    private Button? _confirm;
    private Func<bool>? _canConfirm;
    // The live content child must never hold tab focus.
    private readonly ContentControl _live = new() { IsTabStop = false, Focusable = false };

    public CashShiftView(PosShell shell, PosShiftModel model, CashShiftEntry entry)
    {
        _shell = shell;
        _model = model;
        // Pay-in, pay-out and drop entries all open the movement form. Any unlisted entry lands on
        // Main.
        _page = entry switch
        {
            CashShiftEntry.Open => Page.Open,
            CashShiftEntry.PayIn or CashShiftEntry.PayOut or CashShiftEntry.Drop => Page.Move,
            CashShiftEntry.Close => Page.Close,
            _ => Page.Main,
        };
        // The preselected movement type defaults to pay-in unless the entry names pay-out or drop.
        _moveType = entry switch
        {
            CashShiftEntry.PayOut => CashMovementType.PayOut,
            CashShiftEntry.Drop => CashMovementType.Drop,
            _ => CashMovementType.PayIn,
        };

        // Every field pins a stable automation id.
        _float = Ux.Input(Ux.Id("shift-opening-float-input"), PosAppStrings.PosOpeningFloat, numeric: true);
        _openNote = Ux.Input(null, PosAppStrings.PosNoteOptional);
        _moveAmount = Ux.Input(Ux.Id("shift-move-amount-input"), PosAppStrings.PosAmount, numeric: true);
        _moveReason = Ux.Input(Ux.Id("shift-move-reason-input"), PosAppStrings.PosReasonOptional);
        _supplier = Ux.Input(Ux.Id("shift-move-supplier-input"), PosAppStrings.CashShiftSupplier, padWidth: 120);
        _supplierDoc = Ux.Input(Ux.Id("shift-move-supplier-doc-input"), PosAppStrings.CashShiftSupplierDoc, padWidth: 60);
        _counted = Ux.Input(Ux.Id("shift-counted-cash-input"), PosAppStrings.PosCountedCash, numeric: true);
        _closeNote = Ux.Input(null, PosAppStrings.PosNoteOptional);
        // These fields feed the confirm gate or the discrepancy, so each keystroke refreshes the
        // live parts.
        foreach (var input in new[] { _float, _moveAmount, _counted, _moveReason })
            input.TextChanged += (_, _) => UpdateLive();
        // Live supplier search — debounced so one search lands per pause, not per keystroke;
        // unavailable search degrades to the plain free-text reason.
        _supplier.TextChanged += (_, _) => OnSupplierTyped();

        Content = PosSheet.Frame(
            PosAppStrings.PosShiftManagement,
            _body,
            () => shell.Close(this),
            automationId: "cash-shift-sheet");

        // Baseline shift id, taken before the first change arrives, so the first state event is
        // not mistaken for a shift transition.
        _lastShiftId = model.State.Value.Current?.Id;
        Loaded += (_, _) =>
        {
            // Subscribed on Loaded and dropped on Unloaded, so a sheet taken off screen stops
            // re-rendering, and one shown again picks the state up with a fresh Render.
            model.State.Changed += OnState;
            Render();
        };
        Unloaded += (_, _) => model.State.Changed -= OnState;
    }

    // ---- state ----

    private void OnState(CashShiftUiState _)
    {
        // Model change events are marshalled onto the dispatcher, so the page is always rebuilt on
        // the UI thread, whichever thread raised the change.
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            // A shift transition (open / close / discard) RESETS the drill-down to the main
            // page — the one deliberate exception to per-page state preservation, so a
            // freshly opened shift never lands on the open form and a closed one never
            // offers the close form.
            var shiftId = _model.State.Value.Current?.Id;
            if (shiftId != _lastShiftId)
            {
                _lastShiftId = shiftId;
                // A page is stale only when it no longer fits the shift: the open form with a
                // shift now open, or the movement and close forms with no shift. History and Main
                // survive a transition untouched.
                var stale = (_page == Page.Open && shiftId != null)
                    || ((_page == Page.Move || _page == Page.Close) && shiftId == null);
                if (stale) Go(Page.Main);
            }
            Render();
        }));
    }

    /// <summary>
    /// The location's own currency wins. The session lookup by location id is the fallback.
    /// </summary>
    private string Currency => _model.State.Value.LocationCurrency ?? _shell.Session.CurrencyOf(_model.State.Value.LocationId);

    private void Go(Page page)
    {
        _page = page;
        _model.ClearError();
        if (page == Page.Open)
        {
            _float.Text = "";
            _openNote.Text = "";
        }
        if (page == Page.Move)
        {
            _moveAmount.Text = "";
            _moveReason.Text = "";
            _category = null;
            _supplierId = null;
            _printSlip = false;
            _supplier.Text = "";
            _supplierDoc.Text = "";
            _supplierOptions.Children.Clear();
        }
        if (page == Page.Close)
        {
            _counted.Text = "";
            _closeNote.Text = "";
        }
        Render();
        // After a page change, focus moves to the first field so the cashier can type at once.
        _body.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    // ---- IPosSheet ----

    public bool OnBack()
    {
        // A report overlays any page, so Back first dismisses it. Only on Main does Back leave the
        // sheet.
        if (_model.State.Value.Report != null)
        {
            // Back from a report dismisses it and returns to the page beneath.
            _model.DismissReport();
            return true;
        }
        if (_page == Page.Main) return false;
        Go(Page.Main);
        return true;
    }

    public bool OnEnter()
    {
        if (_primary == null) return false;
        _primary();
        return true;
    }

    // ---- rendering ----

    private void Render()
    {
        // A page re-renders in place: the cashier's next keystroke must reach the
        // on-screen field, so the focused field gets its focus back after each render.
        var focused = Keyboard.FocusedElement as TextBox;
        RenderCore();
        // Focus is restored only to a field still in the tree. A field left out of the new page
        // has no parent and is skipped. Input priority lets the new layout settle first.
        if (focused != null && focused.Parent != null)
            Dispatcher.BeginInvoke(new Func<bool>(() => focused.Focus()), System.Windows.Threading.DispatcherPriority.Input);
    }

    private void RenderCore()
    {
        var st = _model.State.Value;
        // All per-page hooks are reset before building, so Enter or the live gate never runs a
        // previous page's action.
        _body.Children.Clear();
        _primary = null;
        _confirm = null;
        _canConfirm = null;
        _live.Content = null;

        if (st.Report is { } view)
        {
            ReportPage(view.Report, view.Kind, view.Provisional);
        }
        else if (st.LocationChoices.Count > 0)
        {
            // Several locations and none chosen yet: the picker comes first.
            ChooseLocationPage(st);
        }
        else
        {
            switch (_page)
            {
                case Page.Open: OpenPage(st); break;
                case Page.Move: MovePage(st); break;
                case Page.Close: ClosePage(st); break;
                case Page.History: HistoryPage(st); break;
                default: MainPage(st); break;
            }
        }
        UpdateLive();
    }

    /// <summary>Surgical update of the live parts — the confirm button's gate and the close
    /// page's discrepancy — on every keystroke, so the amount fields never lose focus.</summary>
    private void UpdateLive()
    {
        // The confirm button is enabled only when the model is idle and the page's own gate
        // passes. This is re-evaluated on every keystroke without a full re-render.
        if (_confirm != null && _canConfirm != null)
            _confirm.IsEnabled = !_model.State.Value.Busy && _canConfirm();
        if (_page == Page.Close)
        {
            var x = _model.State.Value.CloseXReport;
            // With no parsable count, Discrepancy returns null, which empties the live slot
            // instead of showing an old figure.
            if (x != null) _live.Content = Discrepancy(x);
        }
    }

    private void Add(System.Windows.UIElement el) => _body.Children.Add(el);

    private void PageTitle(string text)
    {
        var title = Ux.Text(text, "Garvora.Text.Title", bold: true);
        title.Margin = new System.Windows.Thickness(0, 0, 0, 8);
        Add(title);
    }

    private void ErrorLine(string? error)
    {
        if (error == null) return;
        var line = Ux.Text(error, "Garvora.Text.Caption", Ux.Rgb(0xb91c1cu));
        line.Margin = new System.Windows.Thickness(0, 4, 0, 4);
        Add(Ux.Group("shift-error", line, error));
    }

    private void Back() => Add(Ux.Wide(Ux.Button(PosAppStrings.PosBack,
        Ux.Id("shift-back-btn"),
        () => Go(Page.Main))));

    // ---- pages ----

    private void MainPage(CashShiftUiState st)
    {
        // The location being worked, so the cashier can tell which drawer the shift belongs to.
        if (st.LocationName is { } locationName)
            Add(Ux.Group("shift-location",
                Ux.Caption(PosAppStrings.PosShiftLocationLabel + ": " + locationName),
                locationName));

        // Age of what is shown: a view offline or after a failed refresh comes from the
        // last confirmed copy, timestamped so a stale total is visually unmistakable.
        if (st.CopyAtMs is { } copyAt)
            Add(Ux.Group("shift-copy-freshness",
                Ux.Caption(Ux.CopyFrom(copyAt)),
                Ux.CopyFrom(copyAt)));

        var shift = st.Current;
        if (st.Loading)
        {
            Add(Ux.Muted(PosAppStrings.PosLoading));
        }
        else if (shift == null)
        {
            Add(StatusChip(PosAppStrings.PosShiftClosedChip, false));
        }
        else
        {
            Add(StatusChip(PosAppStrings.PosShiftOpenChip(Ux.Price(shift.OpeningFloat, Currency)), true));
            Add(Ux.Caption(PosAppStrings.PosShiftCashierLabel + ": " + (shift.Cashier.Name ?? shift.Cashier.Sub)));
            Add(Ux.Caption(PosAppStrings.PosShiftOpenedAt + ": " + Ux.IsoDateTime(shift.OpenedAt)));
            // A shift still awaiting sync carries a pending tag.
            if (shift.Pending)
            {
                var tag = Ux.Text(PosAppStrings.SyncShiftPendingSync, "Garvora.Text.Caption", Ux.Rgb(0xb45309u));
                Add(Ux.Group("shift-pending-sync", tag, PosAppStrings.SyncShiftPendingSync));
            }
        }

        ErrorLine(st.Error);
        Add(new Border { Height = 12 });
        if (shift == null)
        {
            // Enter opens the form only when the button itself is enabled.
            _primary = st.Busy || st.Loading ? null : () => Go(Page.Open);
            var open = Ux.Button(PosAppStrings.PosOpenShift, Ux.Id("shift-open-btn"),
                () => Go(Page.Open), ButtonKind.Primary, !st.Busy && !st.Loading);
            Add(Ux.Wide(open, height: 8));
        }
        else
        {
            Add(Ux.Wide(Ux.Button(PosAppStrings.PosCashInOut,
                Ux.Id("shift-move-btn"), () => Go(Page.Move), ButtonKind.Primary, !st.Busy), height: 8));
            Add(Ux.Wide(Ux.Button(PosAppStrings.PosXReport,
                Ux.Id("shift-x-report-btn"),
                () => _ = _model.XReportAsync(), enabled: !st.Busy), height: 8));
            Add(Ux.Wide(Ux.Button(PosAppStrings.PosCloseShift,
                Ux.Id("shift-close-btn"),
                () => { _ = _model.PrepareCloseAsync(); Go(Page.Close); },
                ButtonKind.Danger, !st.Busy), height: 8));
        }
        // History is addressable while a shift is open — an answer must not hide behind the
        // closed-only chip, because history is most wanted mid-shift.
        Add(Ux.Wide(Ux.Button(PosAppStrings.PosShiftHistory, Ux.Id("shift-history-btn"),
            () => { _ = _model.LoadHistoryAsync(); Go(Page.History); }), height: 8));
    }

    /// <summary>No location chosen: one-tap picker. Day controls stay hidden until a
    /// location is chosen.</summary>
    private void ChooseLocationPage(CashShiftUiState st)
    {
        Add(Ux.Text(PosAppStrings.PosShiftChooseLocation, "Garvora.Text.Body"));
        Add(new Border { Height = 12 });
        foreach (var loc in st.LocationChoices)
        {
            var id = loc.Id;
            Add(Ux.Wide(Ux.Button(loc.DisplayName, Ux.Id("shift-location-" + loc.Id),
                () => _ = _model.SelectLocationAsync(id), enabled: !st.Busy), height: 8));
        }
    }

    private void OpenPage(CashShiftUiState st)
    {
        PageTitle(PosAppStrings.PosOpenShiftTitle);
        ErrorLine(st.Error);
        Add(Ux.Labeled(PosAppStrings.PosOpeningFloat + " (" + Currency + ")", Detach(_float)));
        Add(Ux.Caption(PosAppStrings.PosOpeningFloatHint));
        Add(Ux.Labeled(PosAppStrings.PosNoteOptional, Detach(_openNote)));
        var go = Ux.Button(PosAppStrings.PosOpenShift, Ux.Id("shift-confirm-open-btn"), OpenConfirm, ButtonKind.Primary);
        Confirmed(go, CanConfirmOpen, OpenConfirm);
        Back();
    }

    private void MovePage(CashShiftUiState st)
    {
        PageTitle(PosAppStrings.PosCashInOut);
        ErrorLine(st.Error);

        // Display names for the category keys.
        var names = PosShiftModel.CategoryNames();

        Add(Ux.Segmented(null, PosAppStrings.PosCashInOut,
            (PosAppStrings.PosMovementPayIn, _moveType == CashMovementType.PayIn, () => SetType(CashMovementType.PayIn)),
            (PosAppStrings.PosMovementPayOut, _moveType == CashMovementType.PayOut, () => SetType(CashMovementType.PayOut)),
            (PosAppStrings.PosMovementDrop, _moveType == CashMovementType.Drop, () => SetType(CashMovementType.Drop))));
        Add(Ux.Labeled(PosAppStrings.CashShiftCategory,
            Ux.Segmented("shift-move-category", PosAppStrings.CashShiftCategory,
                [.. CashMovementCategories.ForType(_moveType)
                        .Select(c => (names.TryGetValue(c, out var nice) ? nice : c, _category == c, (Action)(() => SetCategory(c))))])));
        if (_category == null)
            Add(Ux.Muted(PosAppStrings.CashShiftCategoryRequired));
        Add(Ux.Labeled(PosAppStrings.PosAmount + " (" + Currency + ")", Detach(_moveAmount)));

        // Supplier / depositor, optional: a picked card links its id, otherwise the typed
        // name is saved as it stands — with search down, typing still saves.
        bool hasSupplier = CashMovementCategories.HasCounterparty(_moveType, _category);
        if (hasSupplier)
        {
            Add(Ux.Labeled(PosAppStrings.CashShiftSupplier, Detach(_supplier)));
            Add(Detach(_supplierOptions));
            if (_supplierId != null)
                Add(Ux.Row(Ux.Muted(PosAppStrings.CashShiftSupplierLinked + ": " + _supplier.Text),
                    Ux.Button(PosAppStrings.CashShiftSupplierUnlink,
                        Ux.Id("shift-move-supplier-unlink"), () => { _supplierId = null; Render(); })));
            else
                Add(Ux.Muted(PosAppStrings.CashShiftSupplierHint));
        }
        if (CashMovementCategories.DocKind(_moveType, _category) is { } kind)
        {
            // A deposit slip's document number is the bank's slip number; a pay-out's is the
            // supplier's delivery note — both optional.
            bool bank = kind == MovementDocKind.DepositSlip;
            // The same text box serves both document kinds. Its automation id is switched to match
            // the label it carries on this render.
            AutomationProperties.SetAutomationId(_supplierDoc,
                bank ? "shift-move-deposit-doc-input" : "shift-move-supplier-doc-input");
            Add(Ux.Labeled(bank ? PosAppStrings.CashShiftDepositDoc : PosAppStrings.CashShiftSupplierDoc,
                Detach(_supplierDoc)));
        }
        // Some categories REQUIRE the comment: there it is the slip's body, so it is
        // labelled as such AND the missing-comment guard enforces it.
        bool needsComment = CashMovementCategories.NeedsComment(_category);
        Add(Ux.Labeled(needsComment ? PosAppStrings.CashShiftSlipComment : PosAppStrings.PosReasonOptional, Detach(_moveReason)));
        if (needsComment)
            Add(Ux.Muted(PosAppStrings.CashShiftCommentRequired));
        var slip = new CheckBox { Content = PosAppStrings.CashShiftPrintSlip, IsChecked = _printSlip, Margin = new System.Windows.Thickness(0, 8, 0, 0) };
        slip.Click += (_, _) => _printSlip = slip.IsChecked == true;
        Add(Ux.Group("shift-move-print-slip", slip, PosAppStrings.CashShiftPrintSlip));
        var go = Ux.Button(PosAppStrings.PosAddMovement, Ux.Id("shift-confirm-move-btn"), MoveConfirm, ButtonKind.Primary);
        Confirmed(go, CanMove, MoveConfirm);
        Back();
    }

    private void SetCategory(string c)
    {
        // Tapping the selected category again deselects it, which blocks confirmation until one is
        // chosen.
        _category = _category == c ? null : c;
        Render();
    }

    // ---- supplier search ----

    /// <summary>A keystroke in the supplier field clears any CHOSEN link (the name is no
    /// longer the card's) and fires a DEBOUNCED live search — one per pause, dispatched back
    /// to the UI. A query under two characters shows nothing. A failed search leaves the
    /// field a plain free-text reason: search is an enhancement, never a gate.</summary>
    private void OnSupplierTyped()
    {
        if (_settingSupplier) return; // the picker writes the field — not the cashier's hand
        // The link is dropped as soon as the text is edited, because the name no longer matches
        // the card's.
        if (_supplierId != null)
        {
            _supplierId = null;
            Render();
        }
        var q = _supplier.Text.Trim();
        // Every keystroke bumps the sequence. A search started earlier sees a different number and
        // discards itself, both before the call and after it returns.
        var seq = ++_supplierSeq;
        _supplierOptions.Children.Clear();
        // Once a search has failed, the flag stays set for the life of this view. Later typing
        // never searches again and the field stays plain free text.
        if (_suppliersUnavailable || q.Length < 2) return;
        // The 250 ms delay is the debounce: only the search whose sequence is still current when
        // the delay ends goes on to query.
        _ = System.Threading.Tasks.Task.Delay(250).ContinueWith(async _ =>
        {
            // Checked again after the delay, since typing or a pick may have happened meanwhile.
            if (seq != _supplierSeq) return; // superseded by a later keystroke or a pick
            IReadOnlyList<SupplierCard> cards;
            try { cards = await _model.SearchSuppliersAsync(q); }
            catch (OperationCanceledException) { return; }
            catch { _suppliersUnavailable = true; return; }
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                // The results land on the UI thread. A later keystroke or pick since the query
                // started drops them.
                if (seq != _supplierSeq) return;
                _supplierOptions.Children.Clear();
                foreach (var card in cards)
                    _supplierOptions.Children.Add(Ux.Button(
                        card.Name, Ux.Id("shift-move-supplier-option"), () => PickSupplier(card)));
            }));
        }, System.Threading.Tasks.TaskScheduler.Default);
    }

    private void PickSupplier(SupplierCard card)
    {
        // The flag brackets the programmatic write so OnSupplierTyped ignores it. Without it,
        // setting the name would clear the link just being made.
        _settingSupplier = true;
        _supplier.Text = card.Name;
        _settingSupplier = false;
        _supplierId = card.Id;
        // Bumping the sequence invalidates any search still waiting or in flight, so its results
        // cannot reappear under a picked supplier.
        _supplierSeq++; // drop any in-flight search
        _supplierOptions.Children.Clear();
        Render();
    }

    private void SetType(CashMovementType t)
    {
        _moveType = t;
        // A category that is not offered for the new movement type is cleared, so a pay-in never
        // carries a pay-out category.
        if (_category != null && !CashMovementCategories.ForType(t).Contains(_category))
        {
            _category = null;
        }
        Render();
    }

    private void ClosePage(CashShiftUiState st)
    {
        var x = st.CloseXReport;
        PageTitle(PosAppStrings.PosCloseShiftTitle);
        ErrorLine(st.Error);
        // With no X report, closing is still offered in offline mode. Only when neither is
        // available does the page fall back to a message and Back.
        if (x == null && !st.CloseOffline)
        {
            Add(Ux.Muted(st.Busy ? PosAppStrings.PosLoading : PosAppStrings.PosShiftLoadError));
            Back();
            return;
        }
        if (x != null)
        {
            if (st.CloseXProvisional)
                Add(Ux.Group("shift-close-local",
                    Ux.Caption(PosAppStrings.AutonomyShiftCloseLocal),
                    PosAppStrings.AutonomyShiftCloseLocal));
            Add(Summary(x, showCounted: false));
        }
        else
        {
            Add(Ux.Group("shift-close-offline",
                Ux.Text(PosAppStrings.SyncShiftCloseOffline, "Garvora.Text.Body"),
                PosAppStrings.SyncShiftCloseOffline));
        }
        Add(Ux.Labeled(PosAppStrings.PosCountedCash + " (" + Currency + ")", Detach(_counted)));
        Add(Ux.Caption(PosAppStrings.PosCountedCashHint));
        Add(_live); // discrepancy display — filled live by UpdateLive on each keystroke
        Add(Ux.Labeled(PosAppStrings.PosNoteOptional, Detach(_closeNote)));
        var go = Ux.Button(PosAppStrings.PosConfirmClose, Ux.Id("shift-confirm-close-btn"), CloseConfirm,
            ButtonKind.Danger);
        Confirmed(go, CanConfirmClose, CloseConfirm);
        Back();
    }

    /// <summary>Lay out a page's ONE primary action: spaced out from the fields above,
    /// wide, and registered as BOTH the live confirm button and the sheet's Enter handler,
    /// so there is no second copy of the button's gate or handler.</summary>
    private void Confirmed(Button go, Func<bool> can, Action confirm)
    {
        go.Margin = new System.Windows.Thickness(0, 12, 0, 8);
        Add(Ux.Wide(go, height: 8));
        _confirm = go;
        _canConfirm = can;
        _primary = confirm;
    }

    /// <summary>counted − expected (expected includes the float).</summary>
    private System.Windows.UIElement? Discrepancy(CashReport x)
    {
        // An empty or unparsable count shows nothing rather than a shortage of the whole expected
        // cash.
        if (CashShiftMath.ParseCountedCash(_counted.Text) is not { } counted) return null;
        // Worked example: expected 150.00 (float 100 + cash sales 50) and counted 145.00 gives a
        // shortage card showing 5.00.
        var d = CashShiftMath.Discrepancy(counted, x.ExpectedCash);
        var text = d.Kind switch
        {
            DiscrepancyKind.Exact => PosAppStrings.PosExactMatch,
            DiscrepancyKind.Shortage => PosAppStrings.PosShortage,
            _ => PosAppStrings.PosOverage,
        };
        var color = d.Kind == DiscrepancyKind.Exact ? 0x15803du : 0xb91c1cu;
        var card = new Border
        {
            Child = Ux.Split(
                Ux.Text(text, "Garvora.Text.Body", Ux.Rgb(color), bold: true),
                Ux.Text(Ux.Price(d.Amount, Currency), "Garvora.Text.Body", Ux.Rgb(color), bold: true)),
            Background = Ux.Rgb(color, 0.1),
            CornerRadius = new System.Windows.CornerRadius(8),
            Padding = new System.Windows.Thickness(10),
            Margin = new System.Windows.Thickness(0, 8, 0, 0),
        };
        return Ux.Group("shift-discrepancy", card, text + " " + Ux.Price(d.Amount, Currency));
    }

    private void HistoryPage(CashShiftUiState st)
    {
        PageTitle(PosAppStrings.PosShiftHistory);
        HistoryFilters(st);
        ErrorLine(st.Error);
        var history = st.History;
        if (history == null)
        {
            Add(Ux.Muted(PosAppStrings.PosLoading));
        }
        else if (history.Count == 0 && st.HistoryFilter.Active)
        {
            Add(Ux.Group("shift-history-empty", Ux.Muted(PosAppStrings.CashShiftHistoryNoMatches),
                PosAppStrings.CashShiftHistoryNoMatches));
            // Reset goes back to recent shifts with no cashier filter.
            Add(Ux.Button(PosAppStrings.CashShiftHistoryReset, Ux.Id("shift-history-reset"),
                () => _ = _model.LoadHistoryAsync(new ShiftHistoryFilter(ShiftHistoryPeriod.Recent, ""))));
        }
        else if (history.Count == 0)
        {
            Add(Ux.Muted(PosAppStrings.PosNoClosedShifts));
        }
        else
        {
            foreach (var shift in history)
                Add(HistoryRow(shift));
        }
        Add(new Border { Height = 8 });
        Back();
    }

    /// <summary>History filters and the match count on the page they serve; each chip
    /// reloads the history with the changed filter.</summary>
    private void HistoryFilters(CashShiftUiState st)
    {
        void ApplyFilter(ShiftHistoryFilter next) => _ = _model.LoadHistoryAsync(next);

        Add(Ux.Caption(PosAppStrings.CashShiftHistoryCashier));
        var cashiers = new WrapPanel();
        cashiers.Children.Add(Ux.Chip(PosAppStrings.CashShiftHistoryAllCashiers, st.HistoryFilter.CashierSub.Length == 0,
            Ux.Id("shift-history-cashier-all"), () => ApplyFilter(st.HistoryFilter with { CashierSub = "" })));
        foreach (var cashier in st.HistoryCashiers)
            cashiers.Children.Add(Ux.Chip(cashier.Name, st.HistoryFilter.CashierSub == cashier.Sub,
                Ux.Id("shift-history-cashier-" + cashier.Sub),
                () => ApplyFilter(st.HistoryFilter with
                {
                    CashierSub = st.HistoryFilter.CashierSub == cashier.Sub ? "" : cashier.Sub,
                })));
        Add(Ux.Group("shift-history-cashier", cashiers, PosAppStrings.CashShiftHistoryCashier));

        Add(Ux.Caption(PosAppStrings.CashShiftHistoryPeriod));
        var periods = new WrapPanel();
        foreach (var period in ShiftHistoryFilters.All)
            periods.Children.Add(Ux.Chip(HistoryPeriodLabel(period), st.HistoryFilter.Period == period,
                Ux.Id("shift-history-period-" + ShiftHistoryFilters.Id(period)),
                () => { if (st.HistoryFilter.Period != period) ApplyFilter(st.HistoryFilter with { Period = period }); }));
        Add(Ux.Group("shift-history-period", periods, PosAppStrings.CashShiftHistoryPeriod));

        if (st.HistoryFilter.Active && st.History is { } filtered)
        {
            var count = PosAppStrings.CashShiftHistoryCount(filtered.Count);
            Add(Ux.Group("shift-history-count", Ux.Caption(count), count));
        }
    }

    private static string HistoryPeriodLabel(ShiftHistoryPeriod period) => period switch
    {
        ShiftHistoryPeriod.Today => PosAppStrings.CashShiftHistoryPeriodToday,
        ShiftHistoryPeriod.Yesterday => PosAppStrings.CashShiftHistoryPeriodYesterday,
        ShiftHistoryPeriod.Week => PosAppStrings.CashShiftHistoryPeriodWeek,
        ShiftHistoryPeriod.LastWeek => PosAppStrings.CashShiftHistoryPeriodLastWeek,
        ShiftHistoryPeriod.Month => PosAppStrings.CashShiftHistoryPeriodMonth,
        _ => PosAppStrings.CashShiftHistoryPeriodRecent,
    };

    /// <summary>One closed-shift row with the headline shortage or overage for a
    /// reconcilable card, and the Z report view on tap.</summary>
    private System.Windows.UIElement HistoryRow(CashShiftRecord shift)
    {
        var rep = shift.Report;
        var line = new DockPanel();
        var closed = Ux.Text(Ux.IsoDateTime(shift.ClosedAt), "Garvora.Text.Body", bold: true);
        // A negative discrepancy is a shortage. For example, -5.00 shows as "Shortage: 5.00". A
        // zero or missing figure shows no mark.
        if (rep is { Discrepancy: { } d } && d != 0)
        {
            var shortage = d < 0;
            var mark = Ux.Text((shortage ? PosAppStrings.PosShortage : PosAppStrings.PosOverage) + ": " + Ux.Price(Math.Abs(d), Currency),
                "Garvora.Text.Caption", Ux.Rgb(shortage ? 0xb91c1cu : 0xb45309u), bold: true);
            DockPanel.SetDock(mark, Dock.Right);
            line.Children.Add(mark);
        }
        line.Children.Add(closed);
        var sub = (rep != null ? " · " + PosAppStrings.PosGrossSales + ": " + Ux.Price(rep.GrossSales, Currency) : "");
        var row = Ux.CardButton(
            Ux.Column(2, line,
                Ux.Caption(PosAppStrings.PosShiftCashierLabel + ": " + (shift.Cashier.Name ?? shift.Cashier.Sub) + sub)),
            Ux.Id("shift-history-row-" + shift.Id),
            Ux.IsoDateTime(shift.ClosedAt),
            () => { if (rep != null) _model.ShowReport(rep, ReportKind.ZReport); });
        // A row without a report is disabled, since there is no Z view to open.
        row.IsEnabled = rep != null;
        row.Margin = new System.Windows.Thickness(0, 3, 0, 3);
        return row;
    }

    /// <summary>Shared by the live X-report and the history Z view.</summary>
    private void ReportPage(CashReport report, ReportKind kind, bool provisional = false)
    {
        PageTitle(kind == ReportKind.ZReport ? PosAppStrings.PosZReport : PosAppStrings.PosXReport);
        if (provisional)
            Add(Ux.Group("shift-provisional",
                Ux.Caption(PosAppStrings.AutonomyShiftProvisionalReport),
                PosAppStrings.AutonomyShiftProvisionalReport));
        Add(Ux.Caption(PosAppStrings.PosShiftCashierLabel + ": " + (report.Cashier.Name ?? report.Cashier.Sub)));
        Add(Ux.Caption(PosAppStrings.PosShiftOpenedAt + ": " + Ux.IsoDateTime(report.OpenedAt)));
        if (report.ClosedAt is { } closedAt)
            Add(Ux.Caption(PosAppStrings.PosShiftClosedAt + ": " + Ux.IsoDateTime(closedAt)));
        Add(Summary(report, showCounted: true));
        Add(new Border { Height = 8 });
        Add(Ux.Wide(Ux.Button(
            PosAppStrings.CashShiftPrintReport + ": " + (kind == ReportKind.ZReport ? PosAppStrings.PosZReport : PosAppStrings.PosXReport),
            Ux.Id("shift-report-print-btn"),
            () => _ = _model.PrintReportAsync())));
        // Back and Enter both leave the report.
        Add(Ux.Wide(Ux.Button(PosAppStrings.PosBack, Ux.Id("shift-back-btn"), _model.DismissReport)));
        // Enter also dismisses the report, matching the Back button.
        _primary = _model.DismissReport;
    }

    private System.Windows.UIElement Summary(CashReport r, bool showCounted)
    {
        // Every figure rides one label/value row so a long amount cannot push its value out
        // of the card; the live discrepancy stays on the close page, never this view.
        var col = new StackPanel();
        void Row(string label, string value, bool bold = false, string? id = null)
        {
            var cell = Ux.Text(value, "Garvora.Text.Caption", bold: bold);
            // Any id marks the amount with the fixed expected-cash group. Only the expected-cash
            // row passes one.
            System.Windows.UIElement amount = id == null ? cell : Ux.Group("shift-expected-cash", cell, value);
            var line = Ux.Split(Ux.Text(label, "Garvora.Text.Caption", bold: bold), amount);
            line.Margin = new System.Windows.Thickness(0, 2, 0, 2);
            col.Children.Add(line);
        }
        Row(PosAppStrings.PosOpeningFloat, Ux.Price(r.OpeningFloat, Currency));
        Row($"{PosAppStrings.PosSalesCash} ({r.Cash.Count})", Ux.Price(r.Cash.Total, Currency));
        Row($"{PosAppStrings.PosSalesCard} ({r.Card.Count})", Ux.Price(r.Card.Total, Currency));
        if (r.Other.Count > 0)
            Row($"{PosAppStrings.PosSalesOther} ({r.Other.Count})", Ux.Price(r.Other.Total, Currency));
        Row($"{PosAppStrings.PosGrossSales} ({r.OrdersCount})", Ux.Price(r.GrossSales, Currency), bold: true);
        if (r.Tips is { } tips && tips.Total > 0)
            Row($"{PosAppStrings.CashShiftTips} ({tips.Count})", Ux.Price(tips.Total, Currency));
        // Tax and net sales show together, and only when net sales can be computed.
        if (r.Tax is { } tax && CashShiftMath.NetSales(r) is { } net)
        {
            Row($"{PosAppStrings.CashShiftAddOnTax} ({tax.Count})", Ux.Price(tax.Total, Currency));
            Row(PosAppStrings.CashShiftNetSales, Ux.Price(net, Currency), bold: true);
        }
        if (r.Companion is { } fees && fees.Total > 0)
            Row($"{PosAppStrings.CashShiftCompanionFees} ({fees.Count})", Ux.Price(fees.Total, Currency));
        if (r.ServiceCharge is { } sc && sc.Total > 0)
            Row($"{PosAppStrings.CashShiftServiceCharge} ({sc.Count})", Ux.Price(sc.Total, Currency));
        if (r.PayIn > 0) Row(PosAppStrings.PosPayInTotal, Ux.Price(r.PayIn, Currency));
        if (r.PayOut > 0) Row(PosAppStrings.PosPayOutTotal, "−" + Ux.Price(r.PayOut, Currency));
        if (r.Drops > 0) Row(PosAppStrings.PosDropsTotal, "−" + Ux.Price(r.Drops, Currency));
        Row(PosAppStrings.PosExpectedCash, Ux.Price(r.ExpectedCash, Currency), bold: true, id: "expected");
        if (showCounted)
        {
            if (r.CountedCash is { } counted)
                Row(PosAppStrings.PosCountedCash, Ux.Price(counted, Currency));
            // Counted and discrepancy appear only on report views. On the close page the live card
            // shows the discrepancy instead.
            if (r.Discrepancy is { } d && d != 0)
                Row(d < 0 ? PosAppStrings.PosShortage : PosAppStrings.PosOverage,
                    Ux.Price(Math.Abs(d), Currency), bold: true);
        }
        var card = new Border
        {
            Child = col,
            CornerRadius = new System.Windows.CornerRadius(8),
            Padding = new System.Windows.Thickness(10),
            Margin = new System.Windows.Thickness(0, 8, 0, 0),
        };
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        return Ux.Group("shift-report-summary", card, PosAppStrings.PosExpectedCash);
    }

    // ---- helpers ----

    /// <summary>Open / closed indicator — colored pill with a text label, never a hue
    /// alone.</summary>
    private static System.Windows.UIElement StatusChip(string text, bool open)
    {
        var color = open ? 0x15803du : 0x6b7280u;
        return Ux.Pill(text, Ux.Rgb(color), Ux.Rgb(color, 0.12), Ux.Id("shift-status-chip"));
    }

    /// <summary>Reparent a field built once in the constructor onto the page being
    /// rendered.</summary>
    private static T Detach<T>(T el) where T : System.Windows.FrameworkElement
    {
        // A WPF element can have only one parent. The fields are reused across renders, so they
        // are first pulled out of the wrapper panel built on the previous render before being
        // placed again.
        if (el.Parent is System.Windows.Controls.Panel p) p.Children.Remove(el);
        return el;
    }

    /// <summary>
    /// A blank or whitespace-only note is sent as null. Otherwise it is trimmed.
    /// </summary>
    private static string? Note(TextBox t) => string.IsNullOrWhiteSpace(t.Text) ? null : t.Text.Trim();

    private void OpenConfirm()
    {
        if (CashShiftMath.ParseOpeningFloat(_float.Text) is not { } f) return;
        // Opening is ignored while busy, so repeated Enter cannot open twice.
        if (!_model.State.Value.Busy) _ = _model.OpenAsync(f, Note(_openNote));
    }

    /// <summary>Open page with a valid opening float.</summary>
    private bool CanConfirmOpen()
        => CashShiftMath.ParseOpeningFloat(_float.Text) is not null;

    /// <summary>Records the movement with its optional supplier; on success the sheet
    /// returns to the main page.</summary>
    private void MoveConfirm()
    {
        // Same gate as the button, re-checked because Enter can call this directly.
        if (_category is not { } category || !CanMove()) return;
        var supplier = new SupplierPayout(_supplier.Text, _supplierDoc.Text, category, _supplierId);
        if (CashShiftMath.ParseMovementAmount(_moveAmount.Text) is not { } amount) return;
        // A confirm while the model is busy is ignored, so a double Enter records a single
        // movement.
        if (_model.State.Value.Busy) return;
        _ = _model.MovementAsync(_moveType, amount, Note(_moveReason), supplier, _printSlip)
            .ContinueWith(_ => Dispatcher.BeginInvoke(new Action(() =>
            {
                // Return to Main only if the save left no error and the cashier is still on this
                // page.
                if (_model.State.Value.Error == null && _page == Page.Move)
                    Go(Page.Main);
            })), System.Threading.Tasks.TaskScheduler.Default);
    }

    private bool CanMove()
        => CashShiftMath.ParseMovementAmount(_moveAmount.Text) is not null && _category is not null
           && (!CashMovementCategories.NeedsComment(_category) || !string.IsNullOrWhiteSpace(_moveReason.Text));

    private void CloseConfirm()
    {
        if (CashShiftMath.ParseCountedCash(_counted.Text) is not { } c) return;
        // Closing is ignored while busy, so the shift is closed once.
        if (!_model.State.Value.Busy) _ = _model.CloseAsync(c, Note(_closeNote));
    }

    /// <summary>Close page with a valid counted cash amount.</summary>
    private bool CanConfirmClose()
        => CashShiftMath.ParseCountedCash(_counted.Text) is not null;

    private enum Page
    {
        Main,
        Open,
        Move,
        Close,
        History,
    }
}
