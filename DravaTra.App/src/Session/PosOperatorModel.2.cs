using Garvora.Device;
using DravaTra.App.Strings;
using DravaTra.Money;

namespace DravaTra.App.Session;

public sealed class PosOperatorModel
{
    readonly PosSession _session;

    public PosOperatorModel(PosSession session)
    {
        _session = session;
    }

    public StateCell<PinPadUiState> Pad { get; } = new(new PinPadUiState(null, "", false, null));

    public PinOperator? Operator => _session.Operator.Value.Operator;

    public void OpenSwitch()
        => Pad.Value = new PinPadUiState(PinPadRequest.Switch.Instance, "", false, null);

    /// <summary>Закрыть ввод PIN и открыть управление учётными данными персонала.</summary>
    public void OpenManage()
    {
        Close();
        _session.StaffCredentials.Open();
    }

    public void Reset() => _session.SetOperator(null);

    public const int PinMin = 4;
    public const int PinMax = 6;

    public void Digit(char d)
    {
        var st = Pad.Value;
        // On-screen digits are limited to PinMax (6) ASCII digits. PinMin is not checked here.
        if (st.Busy || st.Value.Length >= PinMax || !char.IsAsciiDigit(d)) return;
        Pad.Value = st with { Value = st.Value + d, Error = null };
    }

    /// <summary>Символ с аппаратной клавиатуры: принимается, только если его допускает правило бейджа/PIN.</summary>
    public void Key(char c)
    {
        var st = Pad.Value;
        if (st.Busy || !StaffBadge.AcceptsKey(c)) return;
        // StaffBadge may normalise or reject the combined text. If the value is unchanged, the key
        // is dropped and the current error is kept.
        var next = StaffBadge.InputValue(st.Value + c);
        if (next == st.Value) return;
        Pad.Value = st with { Value = next, Error = null };
    }

    /// <summary>Готов ли ввод к отправке — общее правило бейдж/PIN (<see cref="StaffBadge"/>).</summary>
    public static bool CanSubmit(PinPadUiState st) => !st.Busy && StaffBadge.Classify(st.Value) is not null;

    public void Backspace()
    {
        var st = Pad.Value;
        if (st.Busy || st.Value.Length == 0) return;
        Pad.Value = st with { Value = st.Value[..^1], Error = null };
    }

    public void Close()
    {
        Pad.Value = new PinPadUiState(null, "", false, null);
        // Closing the pad resolves a pending approval with null, so callers awaiting
        // RequestApprovalAsync always complete.
        var approval = _approval;
        _approval = null;
        approval?.TrySetResult(null);
    }

    public async Task SubmitAsync()
    {
        // Запрос берём из состояния, которое правили на входе; живёт он до самого ответа.
        var request = Pad.Value.Request;
        // The request and the value are read once before the await. Busy blocks reentry, and input
        // that StaffBadge cannot classify is never sent.
        if (request is null || Pad.Value.Busy || StaffBadge.Classify(Pad.Value.Value) is not { } entry) return;
        Pad.Value = Pad.Value with { Busy = true, Error = null };

        PinOperator? op;
        try
        {
            // Цифровая строка — учётный номер бейджа или цифровой PIN; ветвление — бейдж против PIN.
            op = entry.Kind == PinPadEntryKind.Badge
                ? await _session.Controller.VerifyBadgeAsync(entry.Value, _session.Life)
                : await _session.Controller.VerifyPinAsync(entry.Value, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Сеть/сервер не дали ответа — это не значит, что PIN неверный: ввод остаётся на месте.
            Pad.Value = Pad.Value with { Busy = false, Error = PosAppStrings.PosPinNetworkError };
            return;
        }

        // A null result means the server rejected the input. The typed value is cleared so it can
        // be re-entered, and the error text depends on whether it was a badge or a PIN.
        if (op is null)
        {
            Pad.Value = Pad.Value with
            {
                Busy = false,
                Value = "",
                Error = entry.Kind == PinPadEntryKind.Badge ? PosAppStrings.ServiceBadgeInvalid : PosAppStrings.PosPinInvalid
            };
            return;
        }

        switch (request)
        {
            case PinPadRequest.Switch:
                _session.SetOperator(op);
                Pad.Value = new PinPadUiState(null, "", false, null);
                break;

            case PinPadRequest.Approve approve:
                // Подтвердить может только роль с правом одобрения; без него подтверждение не проходит.
                if (!PosPermissions.Of(op.Role, _session.Permissions).CanApprove)
                {
                    Pad.Value = Pad.Value with { Busy = false, Value = "", Error = PosAppStrings.PosPinNoApproveRights };
                    break;
                }

                // The pending approval is taken and cleared before the pad closes and before it
                // completes. A Close in between therefore cannot resolve it a second time with
                // null.
                var pending = _approval;
                _approval = null;
                Pad.Value = new PinPadUiState(null, "", false, null); // закрыть до ответа
                pending?.TrySetResult(new ReceiptApproval
                {
                    BySub = op.Sub,
                    ByName = op.Name,
                    ByRole = op.Role,
                    Kind = ApprovalKinds.Wire(approve.Kind),
                    Detail = approve.Detail,
                    At = DateTimeOffset.UtcNow.ToString("O"),
                    Ticket = op.Ticket
                });
                break;

            case PinPadRequest.MenuPeriod:
            {
                // If no handler is registered, the PIN success alone closes the pad.
                var rejectionText = MenuPeriodPin is null ? null : await MenuPeriodPin(op);
                Pad.Value = rejectionText is null
                    ? new PinPadUiState(null, "", false, null)
                    : Pad.Value with { Busy = false, Value = "", Error = rejectionText };
                break;
            }

            case PinPadRequest.ItemEdit:
            {
                // Текст отказа от обработчика становится ошибкой на карточке ввода; без отказа окно закрывается.
                var rejectionText = ItemEditPin is null ? null : await ItemEditPin(op);
                Pad.Value = rejectionText is null
                    ? new PinPadUiState(null, "", false, null)
                    : Pad.Value with { Busy = false, Value = "", Error = rejectionText };
                break;
            }

            case PinPadRequest.BarcodeBind bind:
            {
                var rejectionText = BarcodeBindPin is null ? null : await BarcodeBindPin(op);
                Pad.Value = rejectionText is null
                    ? new PinPadUiState(null, "", false, null)
                    : Pad.Value with { Busy = false, Value = "", Error = rejectionText };
                break;
            }
        }
    }

    /// <summary>Обработчик PIN для правки позиции: текст отказа становится ошибкой на карточке ввода.</summary>
    public Func<PinOperator, Task<string?>>? ItemEditPin { get; set; }

    /// <summary>Обработчик PIN для смены периода меню: текст отказа или null.</summary>
    public Func<PinOperator, Task<string?>>? MenuPeriodPin { get; set; }

    public void RequestMenuPeriodPin()
        => Pad.Value = new PinPadUiState(new PinPadRequest.MenuPeriod(), "", false, null);

    /// <summary>Открыть ввод PIN для правки позиции.</summary>
    public void RequestItemEditPin(string itemName)
        => Pad.Value = new PinPadUiState(new PinPadRequest.ItemEdit(itemName), "", false, null);

    /// <summary>Обработчик PIN для привязки штрихкода: текст отказа или null.</summary>
    public Func<PinOperator, Task<string?>>? BarcodeBindPin { get; set; }

    public void RequestBarcodeBindPin(string code)
        => Pad.Value = new PinPadUiState(new PinPadRequest.BarcodeBind(code), "", false, null);

    /// <summary>Ожидается одно решение за раз: новый запрос завершает прежний без согласия.</summary>
    public Task<ReceiptApproval?> RequestApprovalAsync(ApprovalKind kind, string? detail = null)
    {
        // Only one approval can be pending. Any earlier waiter receives null, meaning no approval.
        // RunContinuationsAsynchronously keeps the waiter's continuation from running inline
        // inside SubmitAsync or Close.
        _approval?.TrySetResult(null);
        var tcs = new TaskCompletionSource<ReceiptApproval?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _approval = tcs;
        Pad.Value = new PinPadUiState(new PinPadRequest.Approve(kind, detail), "", false, null);
        return tcs.Task;
    }

    /// <summary>Аудит чека: текущий оператор и, если есть, согласие подтвердившего.</summary>
    public ReceiptAudit? BuildAudit(ReceiptApproval? approval = null)
    {
        // This returns null only when there is neither a current operator nor an approval. An
        // approval alone still produces an audit whose Operator is null.
        if (Operator is null && approval is null) return null;

        return new ReceiptAudit
        {
            Operator = Operator is { } o ? new ReceiptOperator
            {
                Sub = o.Sub,
                Name = o.Name,
                Role = o.Role,
                Ticket = o.Ticket
            } : null,
            Approval = approval
        };
    }

    TaskCompletionSource<ReceiptApproval?>? _approval;
}
