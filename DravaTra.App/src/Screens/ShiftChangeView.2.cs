/*
 * Shift change sheet that acts as a passive view over PosShiftChangeModel. Attach subscribes to
 * state changes and, on the UI thread, creates the sheet the first time the state is open,
 * refreshes it, and closes it when the state stops being open. Text boxes push edits into the
 * model, and Refresh writes model values back. Comparisons on both sides stop the two from echoing
 * each other. The shift list is rebuilt only when its key changes; status, error and footer are
 * rebuilt on every refresh. While Busy, inputs and chips are disabled and the sheet cannot be
 * dismissed.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// Лист смены работника: выбор смены, новое начало/конец и причина, отправка через модель.
/// <see cref="CanDismiss"/> = <c>false</c>, пока идёт отправка.
/// </summary>
public sealed class ShiftChangeView : UserControl, IPosSheet
{
    private readonly PosShiftChangeModel _model;
    private readonly TextBox _start;
    private readonly TextBox _end;
    private readonly TextBox _reason;
    private readonly UIElement _fields;
    private readonly StackPanel _status;
    private readonly StackPanel _shifts;       // список смен пересоздаётся только при смене набора, выбора или занятости
    private readonly ContentControl _fieldsSlot;
    private readonly StackPanel _error;
    private readonly ContentControl _footer;

    /// <summary>
    /// Key of the last rendered shift list; null makes the first Refresh build it.
    /// </summary>
    private string? _shownShifts;

    /// <summary>
    /// Private: instances are created only by Attach.
    /// </summary>
    private ShiftChangeView(PosShiftChangeModel model)
    {
        _model = model;
        _start = Ux.Input(Ux.Id("pos-shift-change-start"), PosAppStrings.ServiceShiftChangeStart, maxLength: 5);
        _end = Ux.Input(Ux.Id("pos-shift-change-end"), PosAppStrings.ServiceShiftChangeEnd, maxLength: 5);
        _reason = Ux.Input(Ux.Id("pos-shift-change-reason"), PosAppStrings.ServiceShiftChangeReason, maxLength: 500);
        // значения ведёт модель: реагируем только на расхождение с ней
        _start.TextChanged += (_, _) => { if (_start.Text != _model.State.Value.Start) _model.SetStart(_start.Text ?? ""); };
        _end.TextChanged += (_, _) => { if (_end.Text != _model.State.Value.End) _model.SetEnd(_end.Text ?? ""); };
        _reason.TextChanged += (_, _) => { if (_reason.Text != _model.State.Value.Reason) _model.SetReason(_reason.Text ?? ""); };
        _fields = Ux.Column(8,
            Ux.Split(Ux.Labeled(PosAppStrings.ServiceShiftChangeStart, _start), Ux.Labeled(PosAppStrings.ServiceShiftChangeEnd, _end)),
            Ux.Labeled(PosAppStrings.ServiceShiftChangeReason, _reason));
        _status = new StackPanel();
        _shifts = new StackPanel();
        _fieldsSlot = new ContentControl { IsTabStop = false, Focusable = false };
        _error = new StackPanel();
        _footer = new ContentControl { IsTabStop = false, Focusable = false };
        var hint = Ux.Caption(PosAppStrings.ServiceShiftChangeHint);
        hint.Margin = new System.Windows.Thickness(0, 0, 0, 12);
        var body = Ux.Column(8,
            hint,
            _status,
            _shifts,
            _fieldsSlot,
            _error);
        Content = PosSheet.Frame(
            PosAppStrings.ServiceShiftChangeTitle,
            body,
            model.Dismiss,
            "pos-shift-change-sheet",
            _footer,
            grip: true,
            anchored: true);
        // Renders the current state before Attach's own Refresh of the same state.
        Refresh(model.State.Value);
    }

    /// <summary>
    /// Подключить лист к шеллу: лист открывает и закрывает модель; изменения состояния
    /// обрабатываются на UI-потоке.
    /// </summary>
    public static void Attach(PosShell shell, PosShiftChangeModel model)
    {
        // Captured by the handler, so there is at most one open instance per Attach.
        ShiftChangeView? open = null;
        model.State.Changed += st => _ = shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                // open is cleared before Close, so a later state with Open false finds nothing to
                // close.
                if (open is { } o) { open = null; shell.Close(o); }
                return;
            }
            // The sheet is created and registered only on the first open state; later states only
            // refresh it.
            if (open == null) { open = new(model); shell.Open(open, "shift-change", SheetPlacement.Center, width: 480); }
            open.Refresh(st);
        });
    }

    public bool CanDismiss => !_model.State.Value.Busy;

    /// <summary>Enter → отправить, если смена выбрана и отправка не идёт.</summary>
    public bool OnEnter()
    {
        var st = _model.State.Value;
        // Enter is ignored while busy or with no selection, but it is still reported as handled.
        if (st is { Selected: not null, Busy: false }) _ = _model.SubmitAsync();
        return true;
    }

    /// <summary>Закрытие листа снимает сценарий в модели.</summary>
    public void OnClosed() => _model.Dismiss();

    private void Refresh(ShiftChangeUiState st)
    {
        // A null list is treated as empty.
        var shifts = st.Shifts ?? [];

        // Loading, empty message and the worker line are independent and can appear together.
        _status.Children.Clear();
        if (st.Loading) _status.Children.Add(Ux.Group("pos-shift-change-loading", Ux.Caption(PosAppStrings.ServiceShiftChangeLoading), PosAppStrings.ServiceShiftChangeLoading));
        if (st.Empty is { } empty) _status.Children.Add(Ux.Group("pos-shift-change-empty", Ux.Text(empty, "Garvora.Text.Body"), empty));
        if (shifts.Count > 0)
        {
            var who = PosAppStrings.ServiceShiftChangeFor(st.Name);
            _status.Children.Add(Ux.Group("pos-shift-change-who", Ux.Text(who, "Garvora.Text.Body"), who));
        }

        // список смен пересоздаётся только при смене выбора, занятости или набора смен
        var shiftsKey = $"{st.SelectedId}|{st.Busy}|{string.Join(",", shifts.Select(s => s.Id))}";
        if (shiftsKey != _shownShifts)
        {
            _shownShifts = shiftsKey;
            _shifts.Children.Clear();
            foreach (var s in shifts)
            {
                var chip = Ux.Chip(ShiftChange.RowText(s), s.Id == st.SelectedId,
                    Ux.Id("pos-shift-change-shift-" + s.Id),
                    () => _model.Select(s.Id));
                chip.IsEnabled = !st.Busy;
                chip.Margin = new System.Windows.Thickness(0, 0, 0, 4);
                _shifts.Children.Add(chip);
            }
        }

        // поля показываются, когда есть смены; значения берутся из модели
        if (shifts.Count > 0 && !ReferenceEquals(_fieldsSlot.Content, _fields)) _fieldsSlot.Content = _fields;
        // Text is assigned only on a difference, so a value the model already holds doesn't reset
        // what the user is typing.
        if (_start.Text != st.Start) _start.Text = st.Start;
        if (_end.Text != st.End) _end.Text = st.End;
        if (_reason.Text != st.Reason) _reason.Text = st.Reason;
        _start.IsEnabled = _end.IsEnabled = _reason.IsEnabled = !st.Busy;

        _error.Children.Clear();
        if (st.Error is { } error) _error.Children.Add(Ux.Group("pos-shift-change-error", Ux.Caption(error), error));

        // действия: Отмена и, если смена выбрана, отправка
        var actions = new List<UIElement> { Ux.Button(PosAppStrings.PosCancel, null, _model.Dismiss, enabled: !st.Busy) };
        if (st.Selected is not null)
            actions.Add(Ux.Button(st.Busy ? "…" : PosAppStrings.ServiceShiftChangeSend, Ux.Id("pos-shift-change-submit"),
                () => _ = _model.SubmitAsync(), ButtonKind.Primary, enabled: !st.Busy));
        _footer.Content = PosSheet.Actions([.. actions]);
    }
}
