/*
 * Runs the cash-shift sheet as a small page machine. The constructor picks the start page from the
 * entry point, Go switches pages and resets that page's inputs, and every change ends in Render,
 * which rebuilds the body from the model's current state. Model changes arrive through OnState on
 * the dispatcher and send the sheet back to Main when the shift opens or closes underneath a page.
 * The same TextBox instances live for the whole sheet and are re-parented on each render.
 * Background work (supplier search, fiscal-device probes, device cash operations) reports back
 * through DispatchRender, where sequence numbers or shift ids drop stale results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Support;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Money;
using DravaTra.App.Strings;
using DravaTra.ShiftClose;
using Garvora.UI.Controls;
using static DravaTra.App.Ui.Ux;
using static DravaTra.App.Screens.MoneyUx;

namespace DravaTra.App.Screens;

/// <summary>
///     Shift sheet: open a shift, record cash movements, close it with a cash count, browse the
///     history of closed shifts and show X/Z reports. Back returns to the sheet's main page.
///     On close, a count that differs from the expected cash by more than the tolerance asks
///     for an explicit confirmation before the shift is closed.
/// </summary>
public sealed partial class CashShiftView : UserControl, IPosSheet
{
    /// <summary>
    /// The entry point decides the start page. The three movement entries also preselect the
    /// movement type, and any other entry leaves PayIn as the type.
    /// </summary>
    public CashShiftView(PosShell shell, PosShiftModel model, CashShiftEntry entry)
    {
        _shell = shell;
        _model = model;
        _page = entry switch
        {
            CashShiftEntry.Open => Page.Open,
            CashShiftEntry.PayIn or CashShiftEntry.PayOut or CashShiftEntry.Drop => Page.Move,
            CashShiftEntry.Close => Page.Close,
            _ => Page.Main
        };
        _moveType = entry switch
        {
            CashShiftEntry.PayOut => CashMovementType.PayOut,
            CashShiftEntry.Drop => CashMovementType.Drop,
            _ => CashMovementType.PayIn
        };
        _float = AmountField(Input(Id("shift-opening-float-input"), PosAppStrings.PosOpeningFloat, decimalInput: true));
        _openNote = Input(null, PosAppStrings.PosNoteOptional);
        _moveAmount = AmountField(Input(Id("shift-move-amount-input"), PosAppStrings.PosAmount, decimalInput: true));
        _moveReason = Input(Id("shift-move-reason-input"), PosAppStrings.PosReasonOptional);
        _supplier = Input(Id("shift-move-supplier-input"), PosAppStrings.CashShiftSupplier, maxLength: 120);
        _supplierDoc = Input(Id("shift-move-supplier-doc-input"), PosAppStrings.CashShiftSupplierDoc, maxLength: 60);
        _counted = AmountField(Input(Id("shift-counted-cash-input"), PosAppStrings.PosCountedCash, decimalInput: true));
        _closeNote = Input(null, PosAppStrings.PosNoteOptional);

        // Two independent counting grids — the opening float and the closing count — each
        // writing its own amount field.
        _openGrid = new CountGrid(OpenIds, () => OnGridChanged(_openGrid, _float),
            () => OnGridMode(_openGrid, _float));
        // Both callbacks read the grid fields only when they fire, by which time both grids are
        // assigned.
        _closeGrid = new CountGrid(CloseIds, () => OnGridChanged(_closeGrid, _counted),
            () => OnGridMode(_closeGrid, _counted));
        // Amount and reason edits refresh the confirm button and the live discrepancy; the reason
        // field matters because some categories require a comment.
        foreach (var box in (TextBox[])[_float, _moveAmount, _counted, _moveReason])
            box.TextChanged += (_, _) => UpdateLive();
        // Editing the counterparty search text unlinks any chosen supplier and re-queries.
        _supplier.TextChanged += (_, _) => OnSupplierTyped();
        // The footer is handed to the frame, so the primary button stays outside the scrolling
        // body; the frame's close action closes this sheet.
        Content = PosSheet.Frame(PosAppStrings.PosShiftManagement, _body, () => shell.Close(this), "cash-shift-sheet",
            _footer);
        // Seeds the shift tracking so that OnState reacts only to later transitions.
        _lastShiftId = model.State.Value.Current?.Id;
        // Warm the count option so the open page does not wait for it.
        if (_page == Page.Open) _ = model.WarmCountOptionAsync();
        // A sheet opened directly on Move probes the fiscal device at once, as Go does when Move
        // is entered later.
        if (_page == Page.Move) _ = ProbeMoveKktAsync();
        // The view listens to state only while loaded and stops on Unloaded; a later Loaded
        // subscribes again and renders from the current state.
        Loaded += (_, _) =>
        {
            model.State.Changed += OnState;
            Render();
        };
        Unloaded += (_, _) => model.State.Changed -= OnState;
    }

    private readonly PosShell _shell;
    private readonly PosShiftModel _model;
    private readonly StackPanel _body = new();

    private Page _page;
    /// <summary>
    /// Id of the last shift seen, used to tell a real open or close apart from a refresh of the
    /// same shift.
    /// </summary>
    private string _lastShiftId;

    private readonly TextBox _float;
    private readonly TextBox _openNote;
    private readonly TextBox _moveAmount;
    private readonly TextBox _moveReason;
    private readonly TextBox _supplier;
    private readonly TextBox _supplierDoc;
    private readonly StackPanel _supplierOptions = new();
    /// <summary>
    /// Chosen movement category; null means none is chosen, which blocks the movement.
    /// </summary>
    private string _category;
    /// <summary>
    /// Set only by picking a search result; any later edit of the supplier text clears it.
    /// </summary>
    private string _supplierId;
    /// <summary>
    /// Guards the programmatic text write in PickSupplier, so it does not count as typing.
    /// </summary>
    private bool _settingSupplier;
    /// <summary>
    /// Set after a failed supplier search; later keystrokes skip searching.
    /// </summary>
    private bool _suppliersUnavailable;
    /// <summary>
    /// Bumped on each keystroke and each pick; a search whose number is no longer current is
    /// discarded.
    /// </summary>
    private int _supplierSeq;
    private bool _printSlip;
    private readonly TextBox _counted;
    private readonly TextBox _closeNote;
    private readonly CountGrid _openGrid;
    private readonly CountGrid _closeGrid;
    /// <summary>
    /// Chosen close reason; null until picked and reset on entering Close.
    /// </summary>
    private string _reason;
    /// <summary>
    /// Last recount object seen; it is compared by reference to spot a new recount.
    /// </summary>
    private CloseRecount _lastRecount;
    private CashMovementType _moveType;
    /// <summary>
    /// Per-render hooks: the Enter action, the confirm button and its enablement rule. RenderCore
    /// clears them, and a page sets them through Confirmed.
    /// </summary>
    private Action _primary;
    private Button _confirm;
    private Func<bool> _canConfirm;
    /// <summary>
    /// State of the device Z offer: whether the device shift is open (null while unknown), which
    /// shift was probed, the last operation's text, and a guard against overlapping runs.
    /// </summary>
    private bool? _kktOpen;
    private string _kktFor;
    private string _kktResult;
    private bool _kktBusy;
    /// <summary>
    /// Optional mirroring of a movement on the fiscal device: the checkbox value, whether the probe
    /// found the device connected (null while probing), the probe sequence number and the last
    /// outcome line.
    /// </summary>
    private bool _moveKkt;
    private bool? _moveKktConnected;
    private int _moveKktProbe;
    private FiscalOpLine _moveKktStatus;

    /// <summary>Live discrepancy line of the close page, refreshed on every edit of the count.</summary>
    private readonly ContentControl _live = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    ///     The fixed bar under the scroll for a sheet's single primary button, reachable however
    ///     long the page above it grows.
    /// </summary>
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Set by AskBigDiffAsync when the cashier explicitly chose to go back and recount.
    /// </summary>
    private bool _bigDiffRecount;

    private enum Page
    {
        Main,
        Open,
        Move,
        Close,
        History
    }

    /// <summary>
    /// Work is posted to the dispatcher so controls are touched on the UI thread, and it reads the
    /// latest state rather than the argument.
    /// </summary>
    private void OnState(CashShiftUiState _)
    {
        Dispatcher.BeginInvoke(() =>
        {
            // Leave a page only on an actual shift transition, not on a refresh of the same shift:
            // Open leaves once a shift is open, Move/Close leave when their shift closes underneath
            // them; other pages like History stay put.
            var currentId = _model.State.Value.Current?.Id;
            if (currentId != _lastShiftId)
            {
                _lastShiftId = currentId;
                var leave = (_page == Page.Open && currentId != null)
                            || ((_page == Page.Move || _page == Page.Close) && currentId == null);
                if (leave) Go(Page.Main);
            }

            // A recount that just appeared: start it empty so the operator retypes
            // the count they are looking at, never resubmits the stale one.
            var recount = _model.State.Value.CloseRecount;
            if (recount != null && !ReferenceEquals(recount, _lastRecount) && _page == Page.Close)
            {
                _counted.Text = "";
                _closeGrid.Clear();
            }

            // Recorded on every page, so only a recount that appears while Close is showing clears
            // the count; entering Close through Go clears it anyway.
            _lastRecount = recount;
            Render();
        });
    }

    /// <summary>
    /// The location's own currency wins; otherwise the session resolves one from the location id.
    /// </summary>
    private string Currency => _model.State.Value.LocationCurrency ?? _shell.Session.CurrencyOf(_model.State.Value.LocationId);

    /// <summary>
    /// ClearError drops an error left by the previous page. Each page starts from empty inputs.
    /// Open also returns its grid to grid mode and warms the count option. Move clears the
    /// category, the supplier link and the device status, and probes the device again. Close clears
    /// count, note, grid and reason.
    /// </summary>
    private void Go(Page page)
    {
        _page = page;
        _model.ClearError();
        if (page == Page.Open)
        {
            _float.Text = "";
            _openNote.Text = "";
            _openGrid.Reset();
            _ = _model.WarmCountOptionAsync();
        }

        if (page == Page.Move)
        {
            _moveAmount.Text = "";
            _moveReason.Text = "";
            // Fresh move form: no category, no supplier link, no typed counterparty —
            // a leftover supplier never rides along to a different movement.
            _category = null;
            _supplierId = null;
            _printSlip = false;
            _supplier.Text = "";
            _supplierDoc.Text = "";
            _supplierOptions.Children.Clear();
        }

        if (page == Page.Move)
        {
            // Fresh optional-KKT state for this movement: unchecked, no lingering outcome line.
            _moveKkt = false;
            _moveKktStatus = null;
            _moveKktConnected = null;
            _ = ProbeMoveKktAsync();
        }

        if (page == Page.Close)
        {
            _counted.Text = "";
            _closeNote.Text = "";
            _closeGrid.Reset();
            _reason = null;
        }

        Render();
        // Focus moves to the first focusable element of the new page.
        _body.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    /// <summary>
    /// Returns true when Back was handled inside the sheet. A shown report is dismissed first, then
    /// a sub-page returns to Main. Returning false on Main leaves Back unhandled here.
    /// </summary>
    public bool OnBack()
    {
        // The report card is not the main page: Back dismisses it instead of leaving the sheet.
        if (_model.State.Value.Report != null)
        {
            _model.DismissReport();
            return true;
        }

        if (_page == Page.Main) return false;
        Go(Page.Main);
        return true;
    }

    /// <summary>
    /// Returns false when the page has no primary action, such as Main with an open shift, so Enter
    /// is reported as unhandled.
    /// </summary>
    public bool OnEnter()
    {
        if (_primary == null) return false;
        // On the close page Enter only focuses the confirm button: closing always takes a deliberate press.
        if (_page == Page.Close && _model.State.Value.Report == null && _confirm != null)
        {
            if (_confirm.IsEnabled) _confirm.Focus();
            return true;
        }

        _primary();
        return true;
    }

    private void Render()
    {
        // Rendering rebuilds the page; keep the keyboard in the field being typed in.
        var focused = Keyboard.FocusedElement as TextBox;
        RenderCore();
        // Fields are reused across renders. A focused field that still has a parent gets focus
        // back at Input priority, after the dispatcher's higher-priority layout and render work.
        if (focused != null && focused.Parent != null)
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () => focused.Focus());
    }

    /// <summary>
    /// All per-render hooks are reset before building, so a page that sets none leaves Enter inert
    /// and the footer collapsed. Precedence is a shown report, then the location choice, then the
    /// current page.
    /// </summary>
    private void RenderCore()
    {
        var st = _model.State.Value;
        _body.Children.Clear();
        _primary = null;
        _confirm = null;
        _canConfirm = null;
        _live.Content = null;
        SetFooter(null);
        if (st.Report is { } report)
            ReportPage(report.Report, report.Kind, report.Provisional);
        else if (st.LocationChoices.Count > 0)
            ChooseLocationPage(st);
        else
            switch (_page)
            {
                case Page.Open:
                    OpenPage(st);
                    break;
                case Page.Move:
                    MovePage(st);
                    break;
                case Page.Close:
                    ClosePage(st);
                    break;
                case Page.History:
                    HistoryPage(st);
                    break;
                default:
                    MainPage(st);
                    break;
            }

        PosWindowArrange.Apply(_body, PosWindowArrange.PlanOf(_shell, "cashShift"), "shiftActions", _shell);
        // This last call sets the confirm button's enabled state and the live line for the freshly
        // built page.
        UpdateLive();
    }

    /// <summary>
    /// Confirm is enabled only when the model is idle and the page's rule passes. The live
    /// discrepancy is recomputed only on Close with a non-blind X report.
    /// </summary>
    private void UpdateLive()
    {
        if (_confirm != null && _canConfirm != null)
            _confirm.IsEnabled = !_model.State.Value.Busy && _canConfirm();
        if (_page == Page.Close && _model.State.Value.CloseXReport is { Blind: false } x)
            _live.Content = Discrepancy(x);
    }

    private void Add(UIElement el) => _body.Children.Add(el);

    /// <summary>
    /// Used from background continuations: the change and the re-render run together on the UI
    /// thread.
    /// </summary>
    private void DispatchRender(Action change)
    {
        Dispatcher.BeginInvoke(() =>
        {
            change();
            Render();
        });
    }

    private void PageTitle(string text)
    {
        var title = Text(text, "Pos.Text.Title", null, false, true);
        title.Margin = new Thickness(0, 0, 0, 8);
        Add(title);
    }

    private void ErrorLine(string error)
    {
        if (error == null) return;
        var line = ToneLine(error, BannerTone.Error, "Pos.Text.Caption", false);
        line.Margin = new Thickness(0, 4, 0, 4);
        Add(Group("shift-error", line, error));
    }

    /// <summary>
    /// Goes through Go, so the model error is cleared on the way back to Main.
    /// </summary>
    private void Back()
    {
        Add(Wide(Ux.Button(PosAppStrings.PosBack, Id("shift-back-btn"), () => Go(Page.Main), ButtonKind.Quiet, true), 0));
    }

    private void MainPage(CashShiftUiState st)
    {
        if (st.LocationName is { } location)
            Add(Group("shift-location", Caption(PosAppStrings.PosShiftLocationLabel + ": " + location), location));
        if (st.CopyAtMs is { } copyAt)
            Add(Group("shift-copy-freshness", Caption(CopyFrom(copyAt)), CopyFrom(copyAt)));

        var current = st.Current;
        if (st.Loading)
            Add(Muted(PosAppStrings.PosLoading));
        else if (current == null)
            Add(StatusChip(PosAppStrings.PosShiftClosedChip, false));
        else
        {
            // The chip shows the drawer amount as the model computes it, formatted in the sheet's
            // currency.
            Add(StatusChip(PosAppStrings.PosShiftOpenChip(_model.DrawerChipAmount(st, v => Price(v, Currency))), true));
            // The cashier's subject id stands in when no name is known.
            Add(Caption(PosAppStrings.PosShiftCashierLabel + ": " + (current.Cashier.Name ?? current.Cashier.Sub)));
            Add(Caption(PosAppStrings.PosShiftOpenedAt + ": " + IsoDateTime(current.OpenedAt)));
            if (current.Pending)
            {
                var pending = ToneLine(PosAppStrings.SyncShiftPendingSync, BannerTone.Warning, "Pos.Text.Caption", false);
                Add(Group("shift-pending-sync", pending, PosAppStrings.SyncShiftPendingSync));
            }
        }

        ErrorLine(st.Error);
        MoveKktStatus();
        Add(new Border { Height = 12 });
        if (current == null)
        {
            var open = Ux.Button(PosAppStrings.PosOpenShift, Id("shift-open-btn"), () => Go(Page.Open),
                ButtonKind.Primary, !st.Busy && !st.Loading);
            Add(Wide(open, 8));
            // Enter opens a shift only while the button is enabled; with an open shift, no primary
            // action is set.
            _primary = open.IsEnabled ? () => Go(Page.Open) : null;
        }
        else
        {
            Add(Wide(Ux.Button(PosAppStrings.PosCashInOut, Id("shift-move-btn"), () => Go(Page.Move),
                ButtonKind.Primary, !st.Busy), 8));
            Add(Wide(Ux.Button(PosAppStrings.PosXReport, Id("shift-x-report-btn"), () => _model.XReportAsync(),
                ButtonKind.Normal, !st.Busy), 8));
            Add(Wide(Ux.Button(PosAppStrings.PosCloseShift, Id("shift-close-btn"), () =>
            {
                // PrepareCloseAsync is started, not awaited, before the switch; the close page
                // shows loading until the X report arrives in the state.
                _model.PrepareCloseAsync();
                Go(Page.Close);
            }, ButtonKind.Danger, !st.Busy), 8));
        }

        Add(Wide(Ux.Button("🧮 " + PosFiscalOpsTexts.For(_shell.Session.Locale).OpenFromShift, Id("shift-fiscal-ops-btn"),
            _shell.OpenFiscalOps, ButtonKind.Normal, true), 8));
        Add(Wide(Ux.Button(PosAppStrings.PosShiftHistory, Id("shift-history-btn"), () =>
        {
            // History loads in the background; HistoryPage shows loading while the list is null.
            _model.LoadHistoryAsync();
            Go(Page.History);
        }, ButtonKind.Normal, true), 8));
    }

    private void ChooseLocationPage(CashShiftUiState st)
    {
        Add(Text(PosAppStrings.PosShiftChooseLocation, "Garvora.Text.Body", null, false, true));
        Add(new Border { Height = 12 });
        foreach (var location in st.LocationChoices)
        {
            var id = location.Id;
            Add(Wide(Ux.Button(location.DisplayName, Id("shift-location-" + location.Id),
                () => _model.SelectLocationAsync(id), ButtonKind.Normal, !st.Busy), 8));
        }
    }

    private void OpenPage(CashShiftUiState st)
    {
        // Checks the float and any active grid, skips while busy, and sends the note plus a
        // breakdown only when GridCount finds it matches the amount.
        void Confirm()
        {
            if (!CanOpen()) return;
            if (CashShiftMath.ParseOpeningFloat(_float.Text) is not { } amount || _model.State.Value.Busy) return;
            _model.OpenAsync(amount, Note(_openNote), GridCount(_openGrid, amount));
        }

        PageTitle(PosAppStrings.PosOpenShiftTitle);
        ErrorLine(st.Error);
        Add(Labeled(PosAppStrings.PosOpeningFloat + " (" + Currency + ")", Detach(_float)));
        Add(Caption(PosAppStrings.PosOpeningFloatHint));
        AddGrid(st, _openGrid);
        Add(Labeled(PosAppStrings.PosNoteOptional, Detach(_openNote)));
        var go = Ux.Button(PosAppStrings.PosOpenShift, Id("shift-confirm-open-btn"), Confirm, ButtonKind.Primary, true);
        Confirmed(go, CanOpen, Confirm);
        Back();
    }

    private void MovePage(CashShiftUiState st)
    {
        PageTitle(PosAppStrings.PosCashInOut);
        ErrorLine(st.Error);
        // Picking a type re-renders through SetType, which drops a category the new type does not
        // offer.
        Add(Segmented(null, PosAppStrings.PosCashInOut,
        [
            (PosAppStrings.PosMovementPayIn, _moveType == CashMovementType.PayIn, () => SetType(CashMovementType.PayIn)),
            (PosAppStrings.PosMovementPayOut, _moveType == CashMovementType.PayOut, () => SetType(CashMovementType.PayOut)),
            (PosAppStrings.PosMovementDrop, _moveType == CashMovementType.Drop, () => SetType(CashMovementType.Drop))
        ]));

        // Categories are shown by localised name, falling back to the raw id. Tapping the selected
        // category again clears it.
        var names = PosShiftModel.CategoryNames();
        Add(Labeled(PosAppStrings.CashShiftCategory, Segmented("shift-move-category", PosAppStrings.CashShiftCategory,
        [
            .. CashMovementCategories.ForType(_moveType).Select<string, (string, bool, Action)>(c =>
                (names.TryGetValue(c, out var name) ? name : c, _category == c, () => SetCategory(c)))
        ])));
        if (_category == null) Add(Muted(PosAppStrings.CashShiftCategoryRequired));
        Add(Labeled(PosAppStrings.PosAmount + " (" + Currency + ")", Detach(_moveAmount)));

        // The supplier search appears only for types and categories with a counterparty. A linked
        // supplier can be unlinked without clearing the text.
        if (CashMovementCategories.HasCounterparty(_moveType, _category))
        {
            Add(Labeled(PosAppStrings.CashShiftSupplier, Detach(_supplier)));
            Add(Detach(_supplierOptions));
            if (_supplierId != null)
                Add(Row(Muted(PosAppStrings.CashShiftSupplierLinked + ": " + _supplier.Text),
                    Ux.Button(PosAppStrings.CashShiftSupplierUnlink, Id("shift-move-supplier-unlink"), () =>
                    {
                        _supplierId = null;
                        Render();
                    }, ButtonKind.Normal, true)));
            else
                Add(Muted(PosAppStrings.CashShiftSupplierHint));
        }

        // The same document TextBox keeps its text, while its automation id and label follow the
        // document kind: a deposit document or a supplier document.
        if (CashMovementCategories.DocKind(_moveType, _category) is { } docKind)
        {
            var deposit = docKind == MovementDocKind.Deposit;
            AutomationProperties.SetAutomationId(_supplierDoc,
                deposit ? "shift-move-deposit-doc-input" : "shift-move-supplier-doc-input");
            Add(Labeled(deposit ? PosAppStrings.CashShiftDepositDoc : PosAppStrings.CashShiftSupplierDoc,
                Detach(_supplierDoc)));
        }

        // Categories that need a comment relabel the reason field, and CanMove then requires it.
        var needsComment = CashMovementCategories.NeedsComment(_category);
        Add(Labeled(needsComment ? PosAppStrings.CashShiftSlipComment : PosAppStrings.PosReasonOptional,
            Detach(_moveReason)));
        if (needsComment) Add(Muted(PosAppStrings.CashShiftCommentRequired));

        var slip = new CheckBox
        {
            Content = PosAppStrings.CashShiftPrintSlip,
            IsChecked = _printSlip,
            Margin = new Thickness(0, 8, 0, 0)
        };
        // The checkbox is rebuilt on each render from _printSlip, so each click writes straight
        // back to the field.
        slip.Click += (_, _) => _printSlip = slip.IsChecked == true;
        Add(Group("shift-move-print-slip", slip, PosAppStrings.CashShiftPrintSlip));

        var kktTexts = ShiftMoveKkt.For(_shell.Session.Locale);
        // The device option is offered only after the probe reports a connected device. While
        // probing or after a failure it stays hidden, and linked stays false.
        if (_moveKktConnected == true)
        {
            var kkt = new CheckBox
            {
                Content = kktTexts.Label,
                IsChecked = _moveKkt,
                Margin = new Thickness(0, 4, 0, 0)
            };
            kkt.Click += (_, _) => _moveKkt = kkt.IsChecked == true;
            Add(Group("shift-move-kkt", kkt, kktTexts.Label));
        }

        MoveKktStatus();

        // All inputs are captured before anything awaits, so later edits cannot change what is
        // sent. RunAsync receives a record step, which counts as recorded when the model shows no
        // error afterwards, plus the linked flag and the device cash step. Its result line arrives
        // through the continuation below.
        void Confirm()
        {
            var category = _category;
            if (category == null || !CanMove()) return;
            var payout = new SupplierPayout(_supplier.Text, _supplierDoc.Text, category, _supplierId);
            if (CashShiftMath.ParseMovementAmount(_moveAmount.Text) is not { } amount || _model.State.Value.Busy) return;
            var type = _moveType;
            var reason = Note(_moveReason);
            var linked = _moveKkt && _moveKktConnected == true;
            var text = ShiftMoveKkt.Text(reason, names.TryGetValue(category, out var name) ? name : category);
            var lang = _shell.Session.Locale;
            ShiftMoveKkt.RunAsync(async () =>
                    {
                        await _model.MovementAsync(type, amount, reason, payout, _printSlip);
                        return _model.State.Value.Error == null;
                    }, linked, () => KktCashAsync(type, amount, text), lang,
                    recorded => Dispatcher.BeginInvoke(() =>
                    {
                        // Skipped when the movement was not recorded or the cashier has already
                        // left Move.
                        if (!recorded || _page != Page.Move) return;
                        Go(Page.Main);
                        if (!linked) return;
                        _moveKktStatus = ShiftMoveKkt.Running(lang);
                        Render();
                    }))
                .ContinueWith(t =>
                {
                    // Only a task that completed with a status line updates the display; faults
                    // and cancellation leave the status as it was.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result is { } line)
                        DispatchRender(() => _moveKktStatus = line);
                }, TaskScheduler.Default);
        }

        var go = Ux.Button(PosAppStrings.PosAddMovement, Id("shift-confirm-move-btn"), Confirm, ButtonKind.Primary, true);
        Confirmed(go, CanMove, Confirm);
        Back();
    }

    /// <summary>
    /// Needs a parseable amount and a category, and for categories that require a comment, a
    /// non-blank reason.
    /// </summary>
    private bool CanMove() =>
        CashShiftMath.ParseMovementAmount(_moveAmount.Text).HasValue && _category != null
        && (!CashMovementCategories.NeedsComment(_category) || !string.IsNullOrWhiteSpace(_moveReason.Text));

    /// <summary>
    /// Tapping the current category toggles it off.
    /// </summary>
    private void SetCategory(string c)
    {
        _category = _category == c ? null : c;
        Render();
    }

    private void OnSupplierTyped()
    {
        // The text written by PickSupplier is not treated as typing.
        if (_settingSupplier) return;
        if (_supplierId != null)
        {
            _supplierId = null;
            Render();
        }

        var query = _supplier.Text.Trim();
        // Each keystroke takes a new number. The delayed search and its result both check it, so
        // only the latest query, after a 250 ms pause, is searched and shown.
        var seq = ++_supplierSeq;
        _supplierOptions.Children.Clear();
        // Queries under two characters, or any query after a failed search, only clear the
        // options.
        if (_suppliersUnavailable || query.Length < 2) return;
        // A short pause after the last keystroke before searching.
        Task.Delay(250).ContinueWith(async _ =>
        {
            if (seq != _supplierSeq) return;
            IReadOnlyList<SupplierCard> cards;
            try
            {
                cards = await _model.SearchSuppliersAsync(query);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any failure other than cancellation turns search off for the rest of this sheet;
                // nothing in this class resets the flag.
                _suppliersUnavailable = true;
                return;
            }

            await Dispatcher.BeginInvoke(() =>
            {
                if (seq != _supplierSeq) return;
                _supplierOptions.Children.Clear();
                foreach (var card in cards)
                    _supplierOptions.Children.Add(Ux.Button(card.Name, Id("shift-move-supplier-option"),
                        () => PickSupplier(card), ButtonKind.Normal, true));
            });
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Writes the name under the guard so it does not unlink, links the id, bumps the sequence to
    /// discard pending searches, and clears the options.
    /// </summary>
    private void PickSupplier(SupplierCard card)
    {
        _settingSupplier = true;
        _supplier.Text = card.Name;
        _settingSupplier = false;
        _supplierId = card.Id;
        _supplierSeq++;
        _supplierOptions.Children.Clear();
        Render();
    }

    /// <summary>
    /// A category not offered for the new type is dropped, so CanMove requires a new choice.
    /// </summary>
    private void SetType(CashMovementType t)
    {
        _moveType = t;
        if (_category != null && !CashMovementCategories.ForType(t).Contains(_category)) _category = null;
        Render();
    }

    /// <summary>
    /// The button goes into the footer, and UpdateLive uses the rule to enable it; the confirm
    /// action also becomes the Enter action.
    /// </summary>
    private void Confirmed(Button go, Func<bool> can, Action confirm)
    {
        go.Margin = new Thickness(0);
        SetFooter(Wide(go, 0));
        _confirm = go;
        _canConfirm = can;
        _primary = confirm;
    }

    /// <summary>
    /// The frame's bar around the footer collapses when a page sets no primary button.
    /// </summary>
    private void SetFooter(UIElement el)
    {
        if (_footer.Content is FrameworkElement old && !ReferenceEquals(old, el)) _footer.Content = null;
        _footer.Content = el;
        if (_footer.Parent is FrameworkElement bar)
            bar.Visibility = el == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The device shift counts as open only for an Ok status whose data CloseChecklist reads as
    /// open. Errors are logged and count as closed, which hides the offer. The answer applies only
    /// if the report on screen is still for this shift.
    /// </summary>
    private async Task ProbeKktAsync(string loc, string shiftId)
    {
        bool open;
        try
        {
            var result = await _shell.Session.FiscalOps.SendAsync(FiscalCommand.Status, loc, null, false, null,
                _shell.Session.Life);
            open = result is FiscalOpResult.Ok ok && CloseChecklist.KktShiftOpen(ok.Data);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _shell.Session.Log.Warn("shift", "статус ККТ для «Снять Z на ККТ»", e);
            open = false;
        }

        DispatchRender(() =>
        {
            if (_kktFor == shiftId) _kktOpen = open;
        });
    }

    /// <summary>
    /// Each probe takes a sequence number, and only the newest writes the answer. Without a
    /// location the answer is false and the device is not asked.
    /// </summary>
    private async Task ProbeMoveKktAsync()
    {
        var seq = ++_moveKktProbe;
        var loc = _model.State.Value.LocationId;
        var ok = false;
        if (loc != null)
        {
            try
            {
                var result = await _shell.Session.FiscalOps.SendAsync(FiscalCommand.Status, loc, null, false, null,
                    _shell.Session.Life);
                ok = ShiftMoveKkt.Connected(result);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _shell.Session.Log.Warn("shift", "статус ККТ для «Также провести по ККТ»", e);
            }
        }

        DispatchRender(() =>
        {
            if (seq == _moveKktProbe) _moveKktConnected = ok;
        });
    }

    private async Task<FiscalOpLine> KktCashAsync(CashMovementType type, double amount, string text)
    {
        // The operator already chose to mirror the movement: no second confirmation.
        var ops = new PosFiscalOpsModel(_shell.Session, _shell.Models.Operator, (_, _, _) => Task.FromResult(true));
        // Sign and Minor turn the movement type and amount into the device operation's arguments;
        // the outcome line is read from the ops model's state afterwards.
        await ops.CashAsync(ShiftMoveKkt.Sign(type), ShiftMoveKkt.Minor(amount), text);
        return ops.State.Value.Result;
    }

    /// <summary>
    /// Ok maps to the success tone, Warning to warning, and anything else to error.
    /// </summary>
    private void MoveKktStatus()
    {
        if (_moveKktStatus is not { } status) return;
        var tone = status.Tone switch
        {
            FiscalOpTone.Ok => BannerTone.Success,
            FiscalOpTone.Warning => BannerTone.Warning,
            _ => BannerTone.Error
        };
        var line = ToneLine(status.Text, tone, "Pos.Text.Caption", false);
        line.Margin = new Thickness(0, 4, 0, 4);
        Add(Group("shift-move-kkt-status", line, status.Text));
    }

    /// <summary>
    /// _kktBusy blocks a second run, and the finally block releases it even on failure. The
    /// irreversible-action dialog asks for confirmation before the device runs the Z report.
    /// Afterwards the device is probed again so the offer reflects the new state.
    /// </summary>
    private async Task ZKktAsync(string loc, string shiftId)
    {
        if (_kktBusy) return;
        _kktBusy = true;
        var ops = new PosFiscalOpsModel(_shell.Session, _shell.Models.Operator,
            (title, message, ok) => GarvoraDialogs.ConfirmIrreversibleAsync(this, title, message, ok, "fiscal-ops-confirm"));
        try
        {
            await ops.ZReportAsync();
        }
        finally
        {
            _kktBusy = false;
        }

        var line = ops.State.Value.Result?.Text;
        DispatchRender(() =>
        {
            // A null result text keeps the previous line.
            if (line != null) _kktResult = line;
        });
        await ProbeKktAsync(loc, shiftId);
    }

    private void HistoryPage(CashShiftUiState st)
    {
        PageTitle(PosAppStrings.PosShiftHistory);
        HistoryFilters(st);
        ErrorLine(st.Error);
        var history = st.History;
        // A null list means still loading. An empty list under an active filter offers a reset to
        // the recent period with all cashiers, which differs from having no closed shifts at all.
        if (history == null)
            Add(Muted(PosAppStrings.PosLoading));
        else if (history.Count == 0 && st.HistoryFilter.Active)
        {
            Add(Group("shift-history-empty", Muted(PosAppStrings.CashShiftHistoryNoMatches),
                PosAppStrings.CashShiftHistoryNoMatches));
            Add(Ux.Button(PosAppStrings.CashShiftHistoryReset, Id("shift-history-reset"),
                () => _model.LoadHistoryAsync(new ShiftHistoryFilter(ShiftHistoryPeriod.Recent, "")),
                ButtonKind.Normal, true));
        }
        else if (history.Count == 0)
            Add(Muted(PosAppStrings.PosNoClosedShifts));
        else
            foreach (var shift in history)
                Add(HistoryRow(shift));

        Add(new Border { Height = 8 });
        Back();
    }

    private void HistoryFilters(CashShiftUiState st)
    {
        var f = st.HistoryFilter;
        void Load(ShiftHistoryFilter next) => _model.LoadHistoryAsync(next);

        Add(Caption(PosAppStrings.CashShiftHistoryCashier));
        var cashiers = new WrapPanel();
        // "All cashiers" is selected when the filter's cashier is empty. Tapping a selected
        // cashier again returns to all.
        cashiers.Children.Add(Chip(PosAppStrings.CashShiftHistoryAllCashiers, f.CashierSub.Length == 0,
            Id("shift-history-cashier-all"), () => Load(f with { CashierSub = "" })));
        foreach (var c in st.HistoryCashiers)
            cashiers.Children.Add(Chip(c.Name, f.CashierSub == c.Sub, Id("shift-history-cashier-" + c.Sub),
                () => Load(f with { CashierSub = f.CashierSub == c.Sub ? "" : c.Sub })));
        Add(Group("shift-history-cashier", cashiers, PosAppStrings.CashShiftHistoryCashier));

        Add(Caption(PosAppStrings.CashShiftHistoryPeriod));
        var periods = new WrapPanel();
        foreach (var p in ShiftHistoryFilters.All)
            periods.Children.Add(Chip(HistoryPeriodLabel(p), f.Period == p,
                Id("shift-history-period-" + ShiftHistoryFilters.Id(p)), () =>
                {
                    // Tapping the current period does nothing, so nothing is reloaded.
                    if (f.Period != p) Load(f with { Period = p });
                }));
        Add(Group("shift-history-period", periods, PosAppStrings.CashShiftHistoryPeriod));

        // The match count appears only under an active filter once the history is loaded.
        if (f.Active && st.History is { } history)
        {
            var count = PosAppStrings.CashShiftHistoryCount(history.Count);
            Add(Group("shift-history-count", Caption(count), count));
        }
    }

    private static string HistoryPeriodLabel(ShiftHistoryPeriod p) => p switch
    {
        ShiftHistoryPeriod.Today => PosAppStrings.CashShiftHistoryPeriodToday,
        ShiftHistoryPeriod.Yesterday => PosAppStrings.CashShiftHistoryPeriodYesterday,
        ShiftHistoryPeriod.Week => PosAppStrings.CashShiftHistoryPeriodWeek,
        ShiftHistoryPeriod.LastWeek => PosAppStrings.CashShiftHistoryPeriodLastWeek,
        ShiftHistoryPeriod.Month => PosAppStrings.CashShiftHistoryPeriodMonth,
        _ => PosAppStrings.CashShiftHistoryPeriodRecent
    };

    private UIElement HistoryRow(CashShiftRecord shift)
    {
        var rep = shift.Report;
        var head = new DockPanel();
        var closed = Text(IsoDateTime(shift.ClosedAt), "Garvora.Text.Body", null, true, true);
        // A missing report counts as no difference. A negative difference is a shortage in warning
        // tone, a positive one an overage in info tone, shown by absolute value: -120 shows as a
        // shortage of 120.
        var diff = rep?.Discrepancy ?? 0;
        if (rep != null && diff != 0)
        {
            var tag = Numeric(ToneLine(
                (diff < 0 ? PosAppStrings.PosShortage : PosAppStrings.PosOverage) + ": " + Price(Math.Abs(diff), Currency),
                diff < 0 ? BannerTone.Warning : BannerTone.Info, "Pos.Text.Caption", true));
            DockPanel.SetDock(tag, Dock.Right);
            head.Children.Add(tag);
        }

        head.Children.Add(closed);
        var sales = rep != null ? " · " + PosAppStrings.PosGrossSales + ": " + Price(rep.GrossSales, Currency) : "";
        var card = CardButton(
            Column(2, head,
                Caption(PosAppStrings.PosShiftCashierLabel + ": " + (shift.Cashier.Name ?? shift.Cashier.Sub) + sales)),
            Id("shift-history-row-" + shift.Id), IsoDateTime(shift.ClosedAt), () =>
            {
                if (rep != null) _model.ShowReport(rep, ReportKind.Z);
            });
        // Rows without a report cannot open one and are disabled.
        card.IsEnabled = rep != null;
        card.Margin = new Thickness(0, 3, 0, 3);
        return card;
    }

    private void ReportPage(CashReport report, ReportKind kind, bool provisional = false)
    {
        PageTitle(kind == ReportKind.Z ? PosAppStrings.PosZReport : PosAppStrings.PosXReport);
        if (provisional)
            Add(Group("shift-provisional", Caption(PosAppStrings.AutonomyShiftProvisionalReport),
                PosAppStrings.AutonomyShiftProvisionalReport));
        Add(Caption(PosAppStrings.PosShiftCashierLabel + ": " + (report.Cashier.Name ?? report.Cashier.Sub)));
        Add(Caption(PosAppStrings.PosShiftOpenedAt + ": " + IsoDateTime(report.OpenedAt)));
        if (report.ClosedAt is { } closedAt)
            Add(Caption(PosAppStrings.PosShiftClosedAt + ": " + IsoDateTime(closedAt)));
        Add(Summary(report, true));
        Add(new Border { Height = 8 });
        Add(Wide(Ux.Button(
            PosAppStrings.CashShiftPrintReport + ": " + (kind == ReportKind.Z ? PosAppStrings.PosZReport : PosAppStrings.PosXReport),
            Id("shift-report-print-btn"), () => _model.PrintReportAsync(), ButtonKind.Normal, true), 0));

        // The device Z offer is considered only for a closed Z report with a known location. The
        // probe runs once per shift id and re-renders reuse its answer; the button appears only
        // when the device shift is still open.
        if (kind == ReportKind.Z && report.ClosedAt != null)
        {
            var kktLoc = _model.State.Value.LocationId ?? _shell.Session.CurrentLocation?.Id;
            if (kktLoc != null)
            {
                if (_kktFor != report.ShiftId)
                {
                    _kktFor = report.ShiftId;
                    _kktOpen = null;
                    _kktResult = null;
                    _ = ProbeKktAsync(kktLoc, report.ShiftId);
                }

                if (_kktResult is { } result) Add(Muted(result));
                if (_kktOpen == true)
                {
                    var texts = CloseTexts;
                    Add(ToneLine(texts.ZKktHint, BannerTone.Warning, "Pos.Text.Body", false));
                    var shiftId = report.ShiftId;
                    Add(Wide(Ux.Button(texts.ZKkt, Id("shift-z-kkt"), () => ZKktAsync(kktLoc, shiftId),
                        ButtonKind.Danger, !_kktBusy), 8));
                }
            }
        }

        Add(Wide(Ux.Button(PosAppStrings.PosBack, Id("shift-back-btn"), _model.DismissReport, ButtonKind.Quiet, true), 0));
        // Enter dismisses the report, like the Back button.
        _primary = _model.DismissReport;
    }

    /// <summary>
    /// Blind reports show a dash for cash and gross sales and omit expected cash, counted cash and
    /// the difference. Optional rows appear only when present or positive, and net sales need both
    /// a tax entry and a value from NetSales. showCounted adds counted cash and any nonzero
    /// difference.
    /// </summary>
    private UIElement Summary(CashReport r, bool showCounted)
    {
        var col = new StackPanel();

        void Line(string label, string value, bool bold = false, string id = null) =>
            col.Children.Add(AmountRow(label, value, bold ? "Pos.Text.Body" : "Pos.Text.Label", bold ? "LineTotal" : null,
                bold, id == null ? null : Id("shift-expected-cash")));

        Line(PosAppStrings.PosOpeningFloat, Price(r.OpeningFloat, Currency));
        Line($"{PosAppStrings.PosSalesCash} ({r.Cash.Count})", r.Blind ? "—" : Price(r.Cash.Total, Currency));
        Line($"{PosAppStrings.PosSalesCard} ({r.Card.Count})", Price(r.Card.Total, Currency));
        if (r.Other.Count > 0)
            Line($"{PosAppStrings.PosSalesOther} ({r.Other.Count})", Price(r.Other.Total, Currency));
        AddCashRoundingRows(col, r);
        Line($"{PosAppStrings.PosGrossSales} ({r.OrdersCount})", r.Blind ? "—" : Price(r.GrossSales, Currency), true);
        if (r.Tips is { Total: > 0d } tips)
            Line($"{PosAppStrings.CashShiftTips} ({tips.Count})", Price(tips.Total, Currency));
        if (r.Tax is { } tax && CashShiftMath.NetSales(r) is { } net)
        {
            Line($"{PosAppStrings.CashShiftAddOnTax} ({tax.Count})", Price(tax.Total, Currency));
            Line(PosAppStrings.CashShiftNetSales, Price(net, Currency), true);
        }

        if (r.Companion is { Total: > 0d } companion)
            Line($"{PosAppStrings.CashShiftCompanionFees} ({companion.Count})", Price(companion.Total, Currency));
        if (r.ServiceCharge is { Total: > 0d } service)
            Line($"{PosAppStrings.CashShiftServiceCharge} ({service.Count})", Price(service.Total, Currency));
        if (r.PayIn > 0) Line(PosAppStrings.PosPayInTotal, Price(r.PayIn, Currency));
        if (r.PayOut > 0) Line(PosAppStrings.PosPayOutTotal, "−" + Price(r.PayOut, Currency));
        if (r.Drops > 0) Line(PosAppStrings.PosDropsTotal, "−" + Price(r.Drops, Currency));
        if (!r.Blind) Line(PosAppStrings.PosExpectedCash, Price(r.ExpectedCash, Currency), true, "expected");
        if (showCounted && !r.Blind)
        {
            if (r.CountedCash is { } counted) Line(PosAppStrings.PosCountedCash, Price(counted, Currency));
            if (r.Discrepancy is { } diff && diff != 0)
                Line(diff < 0 ? PosAppStrings.PosShortage : PosAppStrings.PosOverage, Price(Math.Abs(diff), Currency), true);
        }

        var surface = Surface(col);
        surface.Margin = new Thickness(0, 8, 0, 0);
        return Group("shift-report-summary", surface, r.Blind ? PosAppStrings.PosXReport : PosAppStrings.PosExpectedCash);
    }

    private void AddCashRoundingRows(StackPanel col, CashReport r)
    {
        var texts = PayOptionsTexts.ForLocale(_shell.Session.Locale);
        var rows = CashRoundingReport.Rows(r, texts.PaperReportRounding, texts.PaperReportDonations,
            v => Price(v, Currency));
        foreach (var row in rows)
        {
            // Fund rows get the fund id. Otherwise the first row is cash rounding when the report
            // has rounding entries, and the remaining rows are donations.
            var id = row.Fund
                ? "pos-report-donation-fund"
                : r.CashRounding is { Count: > 0 } && row == rows[0]
                    ? "pos-report-cash-rounding"
                    : "pos-report-donations";
            var icon = row.Fund ? "" : id == "pos-report-cash-rounding" ? "🪙 " : "💚 ";
            col.Children.Add(AmountRow(icon + row.Label, row.Value, "Pos.Text.Label", null, false, Id(id)));
        }

        // The donations note is added whenever the report has donations.
        if (r.Donations is { Count: > 0 })
            col.Children.Add(Group("pos-report-donations-note", Caption(texts.PaperReportDonationsNote),
                texts.PaperReportDonationsNote));
    }

    private static UIElement StatusChip(string text, bool open) =>
        open
            ? Pill(text, BannerTone.Success, Id("shift-status-chip"))
            : NeutralPill(text, Id("shift-status-chip"));

    /// <summary>
    /// Sheets reuse the same field instances across renders so typed text, handlers and focus
    /// survive. A WPF element can have only one parent, so it is removed from the previous render's
    /// panel before being added again.
    /// </summary>
    private static T Detach<T>(T el) where T : FrameworkElement
    {
        if (el.Parent is Panel panel) panel.Children.Remove(el);
        return el;
    }

    /// <summary>
    /// Blank notes become null; other notes are trimmed, so "  late  " becomes "late".
    /// </summary>
    private static string Note(TextBox t) => string.IsNullOrWhiteSpace(t.Text) ? null : t.Text.Trim();
}
