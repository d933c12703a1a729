/*
 * Drives a barcode-binding sheet from PosBarcodeBindModel's state. Attach keeps one view per
 * barcode code: it re-renders that view on each change via the shell dispatcher, closes it when
 * the state closes, and swaps in a fresh view when the code changes. The view moves through the
 * Pick, Confirm, Done and Undone steps. Refresh shows the search box and result list only in Pick,
 * and rebuilds the step text, error and footer buttons every time. Typing, picking, binding, undo,
 * adding to the ticket, back and close all go to the model, which publishes the next state.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>Bind a scanned barcode to a menu item: pick an item, confirm, then
/// undo the binding or add the item to the ticket. One sheet:
/// <see cref="Attach"/> shows/hides it with the session's state.</summary>
public sealed class PosBarcodeBindView : UserControl, IPosSheet
{
    private readonly PosBarcodeBindModel _model;
    /// <summary>
    /// The barcode this view was built for, fixed for the view's life; Attach compares it with the
    /// state's Code to decide whether to replace the view.
    /// </summary>
    private readonly string _code;
    private readonly TextBox _search;
    private readonly StackPanel _pick = new();
    private readonly StackPanel _list = new();
    private readonly StackPanel _step = new();
    private readonly StackPanel _status = new();
    /// <summary>
    /// The footer's content is replaced on every Refresh with the buttons for the current step.
    /// </summary>
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Holds the candidate list last rendered; Refresh compares it by reference, so the list is
    /// rebuilt only when the model publishes a different list instance.
    /// </summary>
    private IReadOnlyList<CdnMenuItem>? _shown;
    /// <summary>
    /// Set by Attach just before closing a view that a new code is replacing, so that view's
    /// OnClosed skips Dismiss and leaves the model open.
    /// </summary>
    private bool _replaced;

    private PosBarcodeBindView(PosBarcodeBindModel model, string code)
    {
        _model = model;
        _code = code;
        _search = Ux.Input(Ux.Id("pos-bind-barcode-search"),
            PosAppStrings.BarcodeBindSearchPlaceholder, "", false, false);
        // Each text change starts a model search, with null text passed as an empty string.
        _search.TextChanged += (_, _) => _model.Search(_search.Text ?? "");
        var hint = Ux.Caption(PosAppStrings.BarcodeBindHint);
        hint.Margin = new Thickness(0, 0, 0, 8);
        _pick.Children.Add(hint);
        _pick.Children.Add(Ux.Labeled(PosAppStrings.BarcodeBindSearchPlaceholder, _search));
        _list.Margin = new Thickness(0, 8, 0, 0);
        _pick.Children.Add(_list);

        var body = new StackPanel();
        body.Children.Add(_pick);
        body.Children.Add(_step);
        body.Children.Add(_status);
        // The not-found caption is built once from the code, because a view's code never changes.
        var not = PosAppStrings.BarcodeBindNotFound(code);
        Content = PosSheet.Frame(PosAppStrings.BarcodeBindTitle, body, Close,
            "pos-bind-barcode-modal", _footer, null, Ux.Caption(not), true);
        Loaded += (_, _) => _search.Focus();
    }

    public static void Attach(PosShell shell, PosBarcodeBindModel model)
    {
        PosBarcodeBindView? open = null;
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            // When the state is still open but holds a different code, _replaced is set, the old
            // view closes, and execution falls through to build a view for the new code.
            if (!st.Open || (open is not null && open._code != st.Code))
            {
                if (open is not null)
                {
                    var sheet = open;
                    open = null;
                    sheet._replaced = st.Open;
                    shell.Close(sheet);
                }
                if (!st.Open) return;
            }
            if (open is null)
            {
                open = new PosBarcodeBindView(model, st.Code);
                shell.Open(open, "barcode-bind", SheetPlacement.Center, 480);
            }
            open.Refresh(st);
        });
    }

    /// <summary>
    /// Dismissal is refused while an operation is busy.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        // Enter binds in Confirm and adds to the ticket in Done; in every other step it returns
        // false.
        switch (_model.State.Value.Step)
        {
            case BarcodeBindStep.Confirm: _ = _model.BindAsync(); return true;
            case BarcodeBindStep.Done: _model.AddToTicket(); return true;
            default: return false;
        }
    }

    public bool OnBack()
    {
        // Back is consumed only in Confirm; every other step returns false.
        if (_model.State.Value.Step != BarcodeBindStep.Confirm) return false;
        _model.Back();
        return true;
    }

    /// <summary>
    /// Both a shell close and the close button dismiss through the model, so its state ends up
    /// closed either way. A sheet replaced for a new code closes without dismissing.
    /// </summary>
    public void OnClosed() { if (!_replaced) _model.Dismiss(); }

    private void Close() => _model.Dismiss();

    private void Refresh(BarcodeBindUiState st)
    {
        var picking = st.Step == BarcodeBindStep.Pick;
        _pick.Visibility = picking ? Visibility.Visible : Visibility.Collapsed;
        // Null Candidates renders as an empty list, which shows the no-matches caption.
        if (picking && !ReferenceEquals(_shown, st.Candidates))
            RenderList(st.Candidates ?? Array.Empty<CdnMenuItem>());

        // Only Confirm, Done and Undone add step text; Pick leaves this area empty.
        _step.Children.Clear();
        var name = st.Item?.Name ?? "";
        switch (st.Step)
        {
            case BarcodeBindStep.Confirm:
                _step.Children.Add(Ux.Text(PosAppStrings.BarcodeBindConfirm(_code, name),
                    "Garvora.Text.Body", wrap: true));
                break;
            case BarcodeBindStep.Done:
            {
                var done = PosAppStrings.BarcodeBindDone(_code, name);
                _step.Children.Add(Ux.Group("pos-bind-barcode-done", Ux.Text(done, "Garvora.Text.Body",
                    foreground: Ux.Rgb(0x15_80_3D), bold: true, wrap: true), done));
                break;
            }
            case BarcodeBindStep.Undone:
                _step.Children.Add(Ux.Group("pos-bind-barcode-undone", Ux.Text(
                    PosAppStrings.BarcodeBindUndone, "Garvora.Text.Body", wrap: true),
                    PosAppStrings.BarcodeBindUndone));
                break;
        }

        _status.Children.Clear();
        if (st.Error is { } error)
        {
            var err = Ux.Text(error, "Garvora.Text.Caption",
                foreground: Ux.Rgb(0xDC_26_26), wrap: true);
            err.Margin = new Thickness(0, 8, 0, 0);
            _status.Children.Add(Ux.Group("pos-bind-barcode-error", err, error));
        }

        // The search box is disabled while busy, so no search starts mid-operation.
        _search.IsEnabled = !st.Busy;
        // Confirm offers back and bind, Done offers undo and add to ticket, and Pick and Undone
        // get only a close button; every button is disabled while busy.
        _footer.Content = st.Step switch
        {
            BarcodeBindStep.Confirm => PosSheet.Actions(
                Ux.Button(PosAppStrings.BarcodeBindBack, Ux.Id("pos-bind-barcode-back"), _model.Back, enabled: !st.Busy),
                Ux.Button(st.Busy ? "…" : PosAppStrings.BarcodeBindBind, Ux.Id("pos-bind-barcode-confirm"),
                    () => _ = _model.BindAsync(), ButtonKind.Primary, !st.Busy)),
            BarcodeBindStep.Done => PosSheet.Actions(
                Ux.Button(st.Busy ? "…" : PosAppStrings.BarcodeBindUndo, Ux.Id("pos-bind-barcode-undo"),
                    () => _ = _model.UndoAsync(), ButtonKind.Danger, !st.Busy),
                Ux.Button(PosAppStrings.BarcodeBindAddToTicket, Ux.Id("pos-bind-barcode-add"),
                    _model.AddToTicket, ButtonKind.Primary, !st.Busy)),
            _ => PosSheet.Actions(Ux.Button(PosAppStrings.BarcodeBindClose, Ux.Id("pos-bind-barcode-close"),
                Close, enabled: !st.Busy)),
        };
    }

    private void RenderList(IReadOnlyList<CdnMenuItem> items)
    {
        _shown = items;
        _list.Children.Clear();
        if (items.Count == 0)
        {
            _list.Children.Add(Ux.Caption(PosAppStrings.BarcodeBindNoMatches));
            return;
        }
        foreach (var item in items)
        {
            var text = Ux.Text(item.Name, "Garvora.Text.Body", wrap: false);
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            UIElement row = text;
            // The code chip appears only for items with a non-blank PosCode.
            if (!string.IsNullOrWhiteSpace(item.PosCode))
                row = Ux.Split(text, Ux.Caption(PosAppStrings.BarcodeBindCodeChip(item.PosCode)));
            // Each card's closure captures its own item, so a tap picks exactly that item.
            var button = Ux.CardButton(row, Ux.Id("pos-bind-barcode-item"), item.Name,
                () => _model.Pick(item));
            button.Margin = new Thickness(0, 0, 0, 6);
            _list.Children.Add(button);
        }
    }
}
