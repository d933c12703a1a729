using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using static DravaTra.App.Ui.Ux;

namespace DravaTra.App.Screens;

/// <summary>
/// The "scan a barcode that is not in the catalog" sheet.
/// Lookup found nothing; the cashier gets four ways out without leaving the register:
/// bind the code to a catalog product to use next time, sell it by price, create a new
/// product from the scan, or just close.
/// </summary>
public sealed class PosBarcodeBindView : UserControl, IPosSheet
{
    private readonly PosBarcodeBindModel _model;
    private readonly string _code;
    private readonly TextBox _search;
    private readonly StackPanel _pick = new();
    private readonly StackPanel _list = new();
    private readonly StackPanel _step = new();
    private readonly StackPanel _status = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    private IReadOnlyList<CdnMenuItem>? _shown;
    private bool _replaced;

    // Outcome cards on the pick step, rebuilt on every Refresh while that step shows.
    private readonly StackPanel _outcomes = new() { Margin = new Thickness(0d, 0d, 0d, 8d) };

    private readonly TextBlock _hint;
    private readonly UIElement _searchRow;

    /// <summary>The sheet's copy, taken from the model.</summary>
    private readonly PosBarcodeUnknownTexts _t;

    private StackPanel? _form;
    private UserControl? _formGroup;
    private TextBox? _newName;
    private TextBox? _newPrice;
    private readonly ContentControl _newCategories = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _newTax = new() { IsTabStop = false, Focusable = false };

    /// <summary>The picked category id, or null.</summary>
    private string? _newCategory;

    /// <summary>null selects the default tax; otherwise one of <see cref="BarcodeBindUiState.NewItemVat"/>.</summary>
    private string? _newVat;

    private PosBarcodeBindView(PosBarcodeBindModel model, string code)
    {
        _model = model;
        _code = code;
        _search = Input(Id("pos-bind-barcode-search"), PosAppStrings.BarcodeBindSearchPlaceholder, "");
        // Every keystroke goes to the model, and a null text is sent as "".
        _search.TextChanged += (_, _) => _model.Search(_search.Text ?? "");
        _t = model.Texts;

        _pick.Children.Add(_outcomes);
        _hint = Caption(PosAppStrings.BarcodeBindHint);
        _hint.Margin = new Thickness(0d, 0d, 0d, 8d);
        _pick.Children.Add(_hint);
        _searchRow = Labeled(PosAppStrings.BarcodeBindSearchPlaceholder, _search);
        _pick.Children.Add(_searchRow);
        _list.Margin = new Thickness(0d, 8d, 0d, 0d);
        _pick.Children.Add(_list);

        var body = new StackPanel();
        body.Children.Add(_pick);
        body.Children.Add(_step);
        body.Children.Add(_status);
        var notFound = PosAppStrings.BarcodeBindNotFound(code);
        Content = PosSheet.Frame(
            PosAppStrings.BarcodeBindTitle, body, Close, "pos-bind-barcode-modal", _footer,
            noise: Caption(notFound), graphical: true, tablet: true);

        Loaded += (_, _) =>
        {
            // The search box gets focus only when binding is offered; otherwise its row is
            // collapsed.
            if (_model.State.Value.CanBind) _search.Focus();
        };
    }

    /// <summary>Opens the sheet when the model's state opens, replaces it when the scanned code
    /// changes, and closes it once when the state closes.</summary>
    public static void Attach(PosShell shell, PosBarcodeBindModel model)
    {
        PosBarcodeBindView? open = null;
        // `BeginInvoke` runs each state change on the shell's dispatcher thread, whichever thread
        // raised it, and in the order they were queued.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            // A sheet built for one code is never reused for another, so its typed form fields and
            // chosen category and tax cannot carry over to a different scan.
            if (!st.Open || (open is not null && open._code != st.Code))
            {
                // `open` is cleared before `shell.Close` runs. A state change raised during the
                // close then finds no sheet and cannot close the same one twice.
                if (open is not null) { var closing = open; open = null; closing._replaced = st.Open; shell.Close(closing); }
                if (!st.Open) return;
            }

            if (open is null)
            {
                open = new PosBarcodeBindView(model, st.Code);
                shell.Open(open, "barcode-bind", SheetPlacement.Center, 480d);
            }

            // This runs on first open too, so a new sheet shows the current state right away.
            open.Refresh(st);
        });
    }

    /// <summary>
    /// While a write is running, the sheet cannot be dismissed.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    /// <summary>Enter follows the visible primary button; on the pick step it does nothing, so it
    /// never binds whichever row happens to hold keyboard focus.</summary>
    public bool OnEnter()
    {
        switch (_model.State.Value.Step)
        {
            case BarcodeBindStep.Confirm:
                // The task is not awaited, so Enter returns at once.
                _ = _model.BindAsync();
                return true;
            case BarcodeBindStep.Done:
                _model.AddToTicket();
                return true;
            case BarcodeBindStep.NewItem:
                Create();
                return true;
            default:
                return false;
        }
    }

    /// <summary>On the confirm and new-item steps Back returns to picking; elsewhere it is left
    /// to the shell.</summary>
    public bool OnBack()
    {
        var step = _model.State.Value.Step;
        if (step is not (BarcodeBindStep.Confirm or BarcodeBindStep.NewItem)) return false;
        _model.Back();
        return true;
    }

    /// <summary>Safe to call with no form built: empty text goes to the model, which validates it.</summary>
    private void Create() =>
        _model.CreateAsync(_newName?.Text ?? "", _newPrice?.Text ?? "", _newCategory, _newVat);

    // The pick step offers only the outcomes the state allows.
    private void RenderOutcomes(BarcodeBindUiState st)
    {
        // The cards are cleared even when no outcomes are offered, so a stale card never stays.
        _outcomes.Children.Clear();
        if (!st.HasOutcomes) return;
        // This caption is shown only when the cards are the sole way out, because binding is not
        // offered.
        if (!st.CanBind)
        {
            var choose = Caption(_t.Choose);
            choose.Margin = new Thickness(0d, 0d, 0d, 8d);
            _outcomes.Children.Add(choose);
        }

        if (st.CanSellByPrice)
            Outcome("pos-barcode-sell-by-price", _t.SellByPrice, _t.SellByPriceHint,
                _model.SellByPrice, st);
        if (st.CanNewItem)
            Outcome("pos-barcode-new-item", _t.NewItem, _t.NewItemHint, _model.StartNewItem, st);
        // This caption leads into the search below and appears only when binding is offered.
        if (st.CanBind)
        {
            var orBind = Caption(_t.OrBind);
            orBind.Margin = new Thickness(0d, 4d, 0d, 0d);
            _outcomes.Children.Add(orBind);
        }
    }

    /// <summary>The new-item form. Built once: the fields keep what the cashier typed across
    /// refreshes, and the category defaults once — what they pick afterwards is not overwritten.</summary>
    private StackPanel Form(BarcodeBindUiState st)
    {
        if (_form is not null) return _form;

        _newName = Input(Id("pos-barcode-new-item-name"), _t.Name, "", false, false, 120);
        _newPrice = Input(Id("pos-barcode-new-item-price"), _t.Price, "", false, true, 12);

        // Typing clears a stale error; ClearError does so only when no write is running.
        _newName.TextChanged += (_, _) => ClearError();
        _newPrice.TextChanged += (_, _) => ClearError();

        // The category defaults to the catalog's first one: an operator who never opens the list
        // gets the same as one who picked the first chip. The default tax is null.
        _newCategory = st.NewItemCategories?.FirstOrDefault()?.Id;
        // These run after `_newCategory` is set, so the default chip renders as selected.
        RenderCategories(st.NewItemCategories ?? []);
        RenderTax(st.NewItemVat ?? []);

        _form = Column(8d,
            Caption(PosBarcodeUnknownTexts.Fill(_t.CodeLine, "code", _code)),
            Labeled(_t.Name, _newName),
            Labeled(_t.Price, _newPrice),
            Labeled(_t.Category, _newCategories),
            Labeled(_t.Tax, _newTax));
        return _form;
    }

    /// <summary>Tells the model only when there is an error to clear and no write is running.</summary>
    private void ClearError()
    {
        if (_model.State.Value.Error is not null && !_model.State.Value.Busy) _model.ClearError();
    }

    private void RenderCategories(IReadOnlyList<BarcodeNewItemCategory> cats)
    {
        var row = new WrapPanel();
        for (var i = 0; i < cats.Count; i++)
        {
            var c = cats[i];
            var chip = Chip(c.Name, c.Id == _newCategory,
                Id($"pos-barcode-new-item-category-{i}"), () =>
                {
                    _newCategory = c.Id;
                    // The whole row is rebuilt so the highlight moves to the chip just clicked.
                    RenderCategories(cats);
                });
            chip.Margin = new Thickness(0d, 0d, 6d, 6d);
            row.Children.Add(chip);
        }

        _newCategories.Content = Group("pos-barcode-new-item-category", row, _t.Category);
    }

    private void RenderTax(IReadOnlyList<string> vat)
    {
        var row = new WrapPanel();
        var def = Chip(_t.TaxDefault, _newVat is null, Id("pos-barcode-new-item-tax-default"),
            () =>
            {
                _newVat = null;
                RenderTax(vat);
            });
        def.Margin = new Thickness(0d, 0d, 6d, 6d);
        row.Children.Add(def);
        foreach (var token in vat)
        {
            var vatChip = Chip(PosBarcodeUnknown.VatLabel(token, _t), _newVat == token,
                Id("pos-barcode-new-item-tax-" + token), () =>
                {
                    _newVat = token;
                    // The tax row is redrawn so only the chosen chip shows as selected.
                    RenderTax(vat);
                });
            vatChip.Margin = new Thickness(0d, 0d, 6d, 6d);
            row.Children.Add(vatChip);
        }

        _newTax.Content = Group("pos-barcode-new-item-tax", row, _t.Tax);
    }

    /// <summary>Closed without an answer: the model is dismissed. A sheet replaced for a new code closes without dismissing.</summary>
    public void OnClosed() { if (!_replaced) _model.Dismiss(); }

    /// <summary>
    /// The close button dismisses the model just as closing from the shell does.
    /// </summary>
    private void Close() => _model.Dismiss();

    private void Refresh(BarcodeBindUiState st)
    {
        // The pick panel is hidden on other steps, but its outcome cards are rebuilt only while it
        // shows.
        var pick = st.Step == BarcodeBindStep.Pick;
        _pick.Visibility = pick ? Visibility.Visible : Visibility.Collapsed;
        if (pick) RenderOutcomes(st);
        var bind = st.CanBind ? Visibility.Visible : Visibility.Collapsed;
        _hint.Visibility = bind;
        _searchRow.Visibility = bind;
        _list.Visibility = bind;
        // The rows are rebuilt only when the candidates list itself changes, so a click on a row
        // is not lost to a rebuild that replaced it.
        if (pick && st.CanBind && !ReferenceEquals(_shown, st.Candidates)) RenderList(st.Candidates ?? []);

        // Step content is rebuilt on each refresh. The new-item form group is the exception: it is
        // reused, so typed text survives.
        _step.Children.Clear();
        // An empty name is used when the state holds no item.
        var item = st.Item?.Name ?? "";
        switch (st.Step)
        {
            case BarcodeBindStep.Confirm:
                _step.Children.Add(Text(PosAppStrings.BarcodeBindConfirm(_code, item),
                    "Garvora.Text.Body", null, false, true));
                break;
            case BarcodeBindStep.Done:
                var done = PosAppStrings.BarcodeBindDone(_code, item);
                _step.Children.Add(Group("pos-bind-barcode-done",
                    ScreenTone.Toned(done, "Pos.SuccessText", "Garvora.Text.Body", true), done));
                break;
            case BarcodeBindStep.Undone:
                _step.Children.Add(Group("pos-bind-barcode-undone",
                    Text(PosAppStrings.BarcodeBindUndone, "Garvora.Text.Body", null, false, true),
                    PosAppStrings.BarcodeBindUndone));
                break;
            case BarcodeBindStep.NewItem:
                // This is read before `Form` runs below, because `Form` sets `_form`; it is true
                // only on the refresh that first builds the form.
                var built = _form is null;
                _formGroup ??= Group("pos-barcode-new-item-form", Form(st), _t.NewItem);
                _step.Children.Add(_formGroup);
                // This is never null here: the `_formGroup` assignment above has built the form at
                // least once.
                _form!.IsEnabled = !st.Busy;
                // The focus call is queued so that it runs after the new form has entered the
                // visual tree.
                if (built) Dispatcher.BeginInvoke(() => _newName?.Focus());
                break;
        }

        // Only the current error is shown; a refresh without one removes the old message.
        _status.Children.Clear();
        if (st.Error is { } error)
        {
            var message = ScreenTone.Error(error, "Garvora.Text.Caption", false);
            message.Margin = new Thickness(0d, 8d, 0d, 0d);
            _status.Children.Add(Group("pos-bind-barcode-error", message, error));
        }

        // The search box and every footer button are disabled while busy, and primary labels show
        // "…" so a second press cannot start another write.
        _search.IsEnabled = !st.Busy;
        _footer.Content = st.Step switch
        {
            BarcodeBindStep.Confirm => PosSheet.Actions(
                [Button(PosAppStrings.BarcodeBindBack, Id("pos-bind-barcode-back"), _model.Back, enabled: !st.Busy),
                 Button(st.Busy ? "…" : PosAppStrings.BarcodeBindBind,
                     Id("pos-bind-barcode-confirm"), () => _ = _model.BindAsync(), ButtonKind.Primary, !st.Busy)]),
            BarcodeBindStep.NewItem => PosSheet.Actions(
                [Button(_t.Back, Id("pos-barcode-new-item-back"), _model.Back, enabled: !st.Busy),
                 Button(st.Busy ? "…" : _t.Create, Id("pos-barcode-new-item-create"), Create, ButtonKind.Primary, !st.Busy)]),
            BarcodeBindStep.Done => PosSheet.Actions(
                [Button(st.Busy ? "…" : PosAppStrings.BarcodeBindUndo, Id("pos-bind-barcode-undo"),
                     () => _ = _model.UndoAsync(), ButtonKind.Danger, !st.Busy),
                 Button(PosAppStrings.BarcodeBindAddToTicket, Id("pos-bind-barcode-add"),
                     _model.AddToTicket, ButtonKind.Primary, !st.Busy)]),
            _ => PosSheet.Actions([Button(PosAppStrings.BarcodeBindClose, Id("pos-bind-barcode-close"), Close,
                enabled: !st.Busy)]),
        };
    }

    private void RenderList(IReadOnlyList<CdnMenuItem> items)
    {
        // This is recorded even for an empty list, so an unchanged empty result is not rebuilt on
        // the next refresh.
        _shown = items;
        _list.Children.Clear();
        if (items.Count == 0)
        {
            _list.Children.Add(Caption(PosAppStrings.BarcodeBindNoMatches));
            return;
        }

        foreach (var item in items)
        {
            var name = Text(item.Name, "Garvora.Text.Body");
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            UIElement content = name;
            if (!string.IsNullOrWhiteSpace(item.PosCode))
                content = Split(name, Caption(PosAppStrings.BarcodeBindCodeChip(item.PosCode!)));
            var row = CardButton(content, Id("pos-bind-barcode-item"), item.Name,
                () => _model.Pick(item));
            row.Margin = new Thickness(0d, 0d, 0d, 6d);
            _list.Children.Add(row);
        }
    }

    /// <summary>One outcome card on the pick step: its name, a hint of what follows from it,
    /// and the action it runs.</summary>
    private void Outcome(string testId, string title, string hint, Action onClick, BarcodeBindUiState st)
    {
        var row = CardButton(Column(2d, Text(title, "Garvora.Text.Body", null, true, true),
                Caption(hint)),
            Id(testId), title, onClick);
        row.Margin = new Thickness(0d, 0d, 0d, 6d);
        row.MinHeight = 48d;
        // Outcome cards are disabled while a write runs, matching the footer.
        row.IsEnabled = !st.Busy;
        _outcomes.Children.Add(row);
    }
}
