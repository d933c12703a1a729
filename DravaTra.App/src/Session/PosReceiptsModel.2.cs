/*
 * Runs the receipts screen of a point-of-sale session. It loads the current location's receipts
 * and unfinished registry refunds, carries out, resumes or discards refunds, prepares refunds for
 * online orders, attaches loyalty guests and reprints receipt copies. All screen data lives in one
 * immutable ReceiptsUiState record, which the S property replaces with `with` copies. Busy keeps
 * the refund and loyalty actions from overlapping, and Loading also blocks online-order refund
 * preparation. A refund runs in this order: stored-value preparation, manager approval,
 * stored-value closure on the server, the controller refund, then a reload of receipts and the
 * refund registry.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Sync;
using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>Модель экрана чеков: список, фильтр, возврат, перепечатка чека.</summary>
public sealed class PosReceiptsModel
{
    /// <summary>
    /// _s supplies the controller, monitor, log, printers and the Life value passed to every
    /// asynchronous call here; _op handles approvals and audit data; _shift supplies the current
    /// cash shift.
    /// </summary>
    private readonly PosSession _s;
    private readonly PosOperatorModel _op;
    private readonly PosShiftModel _shift;

    /// <summary>Состояние экрана (свои данные + реестр неоконченных возвратов).</summary>
    public StateCell<ReceiptsUiState> State { get; }

    /// <summary>
    /// Reads and writes go through State.Value. Every `S = S with {...}` publishes a whole new
    /// snapshot and keeps every field it does not name.
    /// </summary>
    private ReceiptsUiState S { get => State.Value; set => State.Value = value; }

    /// <summary>
    /// Null when no location is selected; most public actions return early in that case.
    /// </summary>
    private string? LocationId => _s.CurrentLocation?.Id;

    /// <summary>Валюта текущей точки.</summary>
    public string Currency => _s.CurrencyOf(LocationId);

    /// <summary>
    /// Starts with an empty state and a default filter; nothing is loaded until LoadAsync runs.
    /// </summary>
    public PosReceiptsModel(PosSession session, PosOperatorModel op, PosShiftModel shift)
    {
        _s = session;
        _op = op;
        _shift = shift;
        State = new StateCell<ReceiptsUiState>(new ReceiptsUiState());
        Filter = new ReceiptFilter();
    }

    /// <summary>Загрузить чеки точки + реестр неоконченных возвратов.</summary>
    public async Task LoadAsync()
    {
        var loc = LocationId;
        if (loc == null)
        {
            // Only the error is set here; Loading and the existing lists are left as they were.
            S = S with { Error = _s.NoLocationText(PosAppStrings.PosShiftNoLocation) };
            return;
        }
        // Clears all three message slots so results of the previous action do not linger during
        // the reload.
        S = S with { Loading = true, Error = null, Message = null, Warning = null };
        // Параметры лояльности точки — до загрузки чеков.
        try { await _s.TakingSettings.WarmAsync(loc, _s.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        { _s.Log.Error("receipts", "профиль точки (лояльность)", e); }
        // The previous registry list is the fallback, so a failed registry call keeps what is
        // already shown instead of blanking it.
        var unfinished = S.Unfinished;
        try { unfinished = await _s.Controller.UnfinishedRefundsAsync(loc, _s.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "реестр возвратов", e);
        }
        try
        {
            // Receipts and the registry list are published together in one snapshot, which also
            // clears Loading.
            var receipts = await _s.Controller.LoadReceiptsAsync(loc, _s.Life);
            S = S with { Loading = false, Receipts = receipts, Unfinished = unfinished };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "загрузка чеков", e);
            // When receipt loading fails the list becomes empty rather than stale, while the
            // registry result fetched above is still published.
            S = S with { Loading = false, Receipts = Array.Empty<Receipt>(), Unfinished = unfinished,
                Error = PosAppStrings.PosReceiptsLoadError };
        }
        // Принятые реестром, но не доведённые возвраты — довести и перечитать реестр.
        if (unfinished.Any(x => x.RegistryAccepted))
        {
            // Unlike the calls above, these two are not wrapped in try, so an exception here
            // propagates out of LoadAsync after the receipts are already published.
            await _s.Controller.ResumeAcceptedRefundsAsync(loc, _s.Life);
            S = S with { Unfinished = await _s.Controller.UnfinishedRefundsAsync(loc, _s.Life) };
        }
    }

    /// <summary>Кнопка «продолжить возврат» незавершённого реестрового возврата.</summary>
    public async Task ContinueRefundAsync(RefundSaga saga)
    {
        var loc = LocationId;
        // Busy is checked before anything changes state, so a second press while a refund runs
        // does nothing.
        if (loc == null || S.Busy) return;
        S = S with { Busy = true, Error = null, Message = null, Warning = null };
        try
        {
            // The saga is resumed by its id; the result decides between the done message and the
            // incomplete warning.
            var outcome = await _s.Controller.ResumeRefundAsync(saga.Id, false, _s.Life);
            // Only cash refunds change the drawer, so only they trigger a shift refresh, which is
            // started without being awaited.
            if (saga.Method == ReceiptPayMethod.Cash) _ = _shift.RefreshAsync();
            // Property patterns are used, so a null outcome leaves both Message and Warning null.
            // For example, Incomplete true gives only the warning, Incomplete false only the done
            // message.
            S = S with
            {
                Busy = false,
                Message = outcome is { Incomplete: false } ? PosAppStrings.PosRefundDone : null,
                Warning = outcome is { Incomplete: true } ? PosAppStrings.WinRefundIncomplete : null,
            };
        }
        catch (RefundUncertainException ex)
        {
            // The registry still did not answer, so the saga stays pending and shows up again
            // after the reload below.
            _s.Log.Warn("receipts", "возврат: реестр снова не ответил", ex);
            S = S with { Busy = false, Error = PosAppStrings.WinRefundUncertain };
        }
        catch (RefundExceedsException ex)
        {
            _s.Log.Warn("receipts", "возврат сверх остатка (продолжение)", ex);
            S = S with { Busy = false, Error = PosAppStrings.PosRefundExceeds };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "продолжение возврата", ex);
            S = S with { Busy = false, Error = PosAppStrings.PosSaveError };
        }
        // Runs after success and after each handled exception. A cancellation skips it because
        // OperationCanceledException is not caught.
        await ReloadAsync(loc);   // решённый возврат уже не висит
    }

    /// <summary>Кнопка «отменить» ожидающего реестрового возврата.</summary>
    public async Task DiscardRefundAsync(RefundSaga saga)
    {
        var loc = LocationId;
        if (loc == null || S.Busy) return;
        // DiscardRefund is synchronous and Busy is not set around it; a false result only sets the
        // error, and the reload still runs.
        if (!_s.Controller.DiscardRefund(saga.Id))
            S = S with { Error = PosAppStrings.PosSaveError };
        await ReloadAsync(loc);
    }

    /// <summary>Перезагрузить чеки точки + реестр ждущих возвратов (общая часть; best-effort).</summary>
    private async Task ReloadAsync(string loc)
    {
        // This call is not wrapped in try, so a registry failure propagates to the caller; only
        // receipt loading has a fallback.
        var unfinished = await _s.Controller.UnfinishedRefundsAsync(loc, _s.Life);
        IReadOnlyList<Receipt> receipts;
        try
        {
            receipts = await _s.Controller.LoadReceiptsAsync(loc, _s.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // On failure the list already on screen is kept, or an empty list if none was loaded
            // yet.
            receipts = S.Receipts ?? Array.Empty<Receipt>();
        }
        S = S with { Receipts = receipts, Unfinished = unfinished };
    }

    /// <summary>Фильтр списка чеков.</summary>
    public ReceiptFilter Filter { get; set; }

    /// <summary>Открыть возврат по чеку.</summary>
    public void OpenRefund(Receipt receipt, RefundMode mode)
        => S = S with { RefundTarget = receipt, RefundMode = mode, Error = null, Message = null };

    /// <summary>
    /// Only the target is cleared; RefundMode keeps its last value until the next OpenRefund.
    /// </summary>
    public void CloseRefund()
        => S = S with { RefundTarget = null, Error = null, Message = null };

    /// <summary>Подтвердить возврат строками чека.</summary>
    /// <param name="qtyByIdx">Ручной выбор: индекс строки чека → количество к возврату.</param>
    /// <param name="full">Возврат целиком на весь остаток.</param>
    /// <param name="reason">Причина.</param>
    /// <param name="method">Как вернули: наличными или на карту.</param>
    /// <param name="restock">Восстановить остаток на точке? Нет — списать как брак.
    /// <c>null</c> — вопрос не задавался.</param>
    public async Task ConfirmRefundAsync(IReadOnlyDictionary<int, double>? qtyByIdx, bool full,
        string? reason, ReceiptPayMethod method, bool? restock)
    {
        var target = S.RefundTarget;
        var loc = LocationId;
        // Needs an open refund dialog, a location and no running action.
        if (target == null || loc == null || S.Busy) return;
        // The refund is booked against the open shift's id, so a closed or missing shift stops it
        // here.
        var shift = _shift.State.Value.Current;
        if (shift is not { IsOpen: true })
        {
            S = S with { Error = PosAppStrings.PosShiftRequired };
            return;
        }
        // A null or empty selection is rejected before the stored-value step, even though a
        // stored-value plan later replaces the selection.
        if (qtyByIdx is not { Count: > 0 })
        {
            S = S with { Error = PosAppStrings.PosRefundNothing };
            return;
        }
        // Сертификат/абонемент — свой шаг: план возврата из остатка.
        var exchange = S.RefundMode == RefundMode.Exchange;
        // A null result means the error is already set, or the operator declined or could not be
        // asked. Nothing else needs to be done here.
        var prep = await PrepareStoredValueRefundAsync(target, loc, exchange);
        if (prep == null) return;                         // блокирован / пусто / отменено
        // For a gift card or membership the server-derived plan overrides the manual quantities
        // and the full flag.
        if (prep.Plan is { } svPlan)
        {
            qtyByIdx = svPlan.Items;
            full = svPlan.Full;
        }

        // Без права на возврат — подтверждение менеджера.
        ReceiptApproval? approval = null;
        // Approval is asked only when permissions exist and CanVoid is false; null Permissions
        // skip the approval step.
        if (_s.Operator.Value.Permissions is { CanVoid: false })
        {
            approval = await _op.RequestApprovalAsync(
                ApprovalKind.Refund, $"#{target.Number}");
            if (approval == null) return;
        }
        // Busy is set only after the approval dialog, so a declined approval leaves the state
        // untouched.
        S = S with { Busy = true, Error = null, Message = null, Warning = null };
        try
        {
            // Сертификат/абонемент закрывается до проведения возврата.
            var closed = await CloseStoredValueAsync(target, loc, prep);
            // On failure CloseStoredValueAsync has already cleared Busy and set the error;
            // returning inside try skips the refund.
            if (!closed) return;
            // A blank or whitespace reason is sent as null; anything else is trimmed.
            var trimmedReason = string.IsNullOrWhiteSpace(reason) ? null : reason!.Trim();
            // Computed from the list loaded before this refund, so it reflects only earlier
            // refunds of the receipt.
            var partlyRefunded = ReceiptsMath.RefundStateOf(target, S.Receipts ?? Array.Empty<Receipt>())
                                 != RefundState.None;
            // restock is mapped so that false is passed as false, while true and null are both
            // passed as null.
            var outcome = await _s.Controller.RefundReceiptAsync(loc, shift.Id, target.Id, qtyByIdx, full, trimmedReason, method,
                _op.BuildAudit(approval), restock is false ? false : null, _s.Life, target, partlyRefunded);
            var refund = outcome.Refund;
            var fiscal = outcome.Fiscal;
            // A cash refund changes the drawer, so the shift refresh is started without being
            // awaited.
            if (method == ReceiptPayMethod.Cash) _ = _shift.RefreshAsync();
            // An order journal entry is written only when the receipt has an order id and the
            // monitor lists that order (case-insensitive match). The append is not awaited. A full
            // refund also sets paymentStatus to refunded.
            if (target.OrderId is { } oid
                && _s.Monitor.Orders.Orders.FirstOrDefault(o => string.Equals(o.OrderId, oid, StringComparison.OrdinalIgnoreCase)) is OrderSummary sum)
                _ = _s.Controller.AppendPosLogAsync(_s.Monitor.OrderFolder(sum.LocationId), sum.OrderId,
                    new JsonObject { ["action"] = "refund", ["receiptId"] = refund.Id,
                        ["amount"] = Math.Abs(refund.Total) },
                    full ? new JsonObject { ["paymentStatus"] = "refunded" } : null, _s.Life);
            // When a fiscal result exists its flash text is appended after a separator to the
            // final message.
            var flashTail = fiscal != null ? " · " + _s.Controller.FiscalFlashMessage(fiscal) : "";
            // Reload failures after a completed refund do not turn it into an error; the previous
            // lists are kept instead.
            IReadOnlyList<Receipt> receipts;
            try
            {
                receipts = await _s.Controller.LoadReceiptsAsync(loc, _s.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                receipts = S.Receipts ?? Array.Empty<Receipt>();
            }
            var unfinished = S.Unfinished;
            try { unfinished = await _s.Controller.UnfinishedRefundsAsync(loc, _s.Life); }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _s.Log.Error("receipts", "реестр возвратов", e);
            }
            // The message is picked in order: exchange text first, then the stored-value done
            // text, then the generic done text. After a gift card closure without exchange, for
            // example, the gift-card done text plus the fiscal tail is shown.
            S = S with {
                Busy = false, Receipts = receipts,
                Unfinished = unfinished,
                RefundTarget = null,
                Message = (exchange ? PosAppStrings.PosExchangeStartNew
                    : prep.Done ?? PosAppStrings.PosRefundDone) + flashTail,
                Warning = outcome.Incomplete ? PosAppStrings.WinRefundIncomplete : null,
            };
            // Обмен: сразу новая продажа на вкладке.
            if (exchange && Taking is { } taking)
            {
                // The new sale is linked to the refund receipt id, after which the whole screen
                // state is replaced by a fresh empty one.
                taking.StartExchange(refund.Id);
                S = new ReceiptsUiState();
                // Raised only when a taking tab is attached and the refund was an exchange.
                ExchangeStarted?.Invoke();
            }
        }
        // Реестр не ответил: возврат ждёт повтора — подтянуть реестр ждущих возвратов.
        catch (RefundUncertainException ex)
        {
            // RefundTarget is cleared so the dialog closes; the refund waits in the registry and
            // is listed there after the refresh below.
            _s.Log.Warn("receipts", "возврат: реестр не ответил", ex);
            S = S with { Busy = false, RefundTarget = null, Error = PosAppStrings.WinRefundUncertain };
            try { S = S with { Unfinished = await _s.Controller.UnfinishedRefundsAsync(loc, _s.Life) }; }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _s.Log.Error("receipts", "реестр возвратов", e);
            }
        }
        catch (RefundExceedsException ex)
        {
            // Here RefundTarget stays set, unlike in the uncertain case, so the dialog remains
            // open with its selection.
            _s.Log.Warn("receipts", "возврат сверх остатка", ex);
            S = S with { Busy = false, Error = PosAppStrings.PosRefundExceeds };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "возврат", ex);
            S = S with { Busy = false, Error = PosAppStrings.PosSaveError };
        }
    }

    /// <summary>Подтверждение действия: заголовок, текст, кнопка → согласие.</summary>
    public Func<string, string, string, Task<bool>>? AskConfirm { get; set; }

    /// <summary>Результат подготовки возврата сертификата/абонемента.</summary>
    private sealed class StoredValuePrep
    {
        /// <summary>
        /// Kind null marks an ordinary receipt. Then Plan is null and CloseStoredValueAsync returns
        /// true at once.
        /// </summary>
        public StoredValueKind? Kind { get; init; }
        public StoredValueRefundPlan? Plan { get; init; }
        /// <summary>
        /// Amount from the preview in minor units; the closing call must return exactly this value.
        /// </summary>
        public long PreviewMinor { get; init; }
        public IReadOnlyDictionary<int, double> Remaining { get; init; } = new Dictionary<int, double>();
        /// <summary>
        /// Set only by CloseStoredValueAsync after a successful closure, and used as the final
        /// success message.
        /// </summary>
        public string? Done { get; set; }
    }

    private async Task<StoredValuePrep?> PrepareStoredValueRefundAsync(Receipt target,
        string loc, bool exchange)
    {
        // Не сертификат и не абонемент — обычный возврат.
        var kind = StoredValueRefund.KindOf(target);
        // An ordinary receipt gets an empty prep, so the caller keeps the manual selection.
        if (kind == null) return new StoredValuePrep();

        var mb = kind is StoredValueKind.Membership;
        // The block depends on the stored-value kind, whether the cloud is reachable and whether
        // this is an exchange.
        var block = StoredValueRefund.Block(kind, _s.CloudReachable(), exchange);
        if (block is { } b)
        {
            S = S with { Error = SvBlockText(mb, b) };
            return null;
        }
        var priors = S.Receipts ?? Array.Empty<Receipt>();
        // Quantities still refundable per line, derived from earlier refunds in the loaded list;
        // the same map is sent to preview and to closure.
        var remaining = ReceiptsMath.RemainingByLine(target, priors);
        // Busy covers only the preview request and is cleared either right after it or in the
        // catch below.
        S = S with { Busy = true, Error = null, Message = null };
        StoredValueRefundQuote quote;
        try
        {
            // previewOnly true asks for a quote without closing anything.
            quote = await _s.Controller.StoredValueRefundAsync(loc, target, kind,
                remaining, previewOnly: true, _s.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Warn("receipts", "возврат сертификата/абонемента: превью", e);
            // A StoredValueRefundException code selects a specific text; any other exception uses
            // the kind-specific preview-failed text.
            S = S with { Busy = false, Error = SvErrorText(mb,
                (e as StoredValueRefundException)?.Code,
                mb ? PosAppStrings.SvRefundMbPreviewFailed : PosAppStrings.SvRefundGcPreviewFailed) };
            return null;
        }
        S = S with { Busy = false };
        // A null plan means nothing is left to refund for the quoted amount.
        var plan = StoredValueRefund.Plan(target, remaining, quote.RefundMinor);
        if (plan == null)
        {
            S = S with { Error = mb ? PosAppStrings.SvRefundMbNothingLeft
                : PosAppStrings.SvRefundGcNothingLeft };
            return null;
        }
        // Повтор уже закрытого возврата — без подтверждения.
        if (!quote.Duplicate)
        {
            // With no confirmation handler attached the refund stops silently, with no error
            // shown.
            var ask = AskConfirm;
            if (ask == null) return null;
            // The receipt's own currency is used when present, otherwise the location currency.
            var amount = OrderDisplay.FormatPrice(plan.AmountMajor, target.Currency ?? Currency);
            var number = target.Number.ToString(CultureInfo.InvariantCulture);
            var warning = mb ? PosAppStrings.SvRefundMbConfirmMessage(amount, number, quote.Label)
                : PosAppStrings.SvRefundGcConfirmMessage(amount, number, quote.Label);
            // For a partial plan the warning also shows what was paid on the receipt.
            if (StoredValueRefund.Partial(plan, target))
            {
                var paid = OrderDisplay.FormatPrice(target.Total, target.Currency ?? Currency);
                warning += mb ? PosAppStrings.SvRefundMbConfirmPartial(paid)
                    : PosAppStrings.SvRefundGcConfirmPartial(paid);
            }
            if (!await ask(mb ? PosAppStrings.SvRefundMbConfirmTitle
                    : PosAppStrings.SvRefundGcConfirmTitle, warning,
                PosAppStrings.SvRefundConfirmOk)) return null;
        }
        // Only this path returns a non-empty prep; PreviewMinor keeps the quote so the closure can
        // be checked against it.
        return new StoredValuePrep { Kind = kind, Plan = plan, Remaining = remaining,
            PreviewMinor = quote.RefundMinor };
    }

    /// <summary>Закрыть сертификат/абонемент на сервере до проведения возврата.
    /// Сумма изменилась с превью — возврат не проводится.</summary>
    private async Task<bool> CloseStoredValueAsync(Receipt target, string loc, StoredValuePrep sv)
    {
        var kind = sv.Kind;
        // Ordinary receipts need no closure.
        if (kind == null) return true;
        var mb = kind is StoredValueKind.Membership;
        StoredValueRefundQuote closed;
        try
        {
            // Same receipt, kind and remaining map as the preview, but previewOnly false.
            closed = await _s.Controller.StoredValueRefundAsync(loc, target, kind,
                sv.Remaining, previewOnly: false, _s.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Warn("receipts", "возврат сертификата/абонемента: закрытие", e);
            S = S with { Busy = false, Error = SvErrorText(mb,
                (e as StoredValueRefundException)?.Code,
                mb ? PosAppStrings.SvRefundMbCloseFailed : PosAppStrings.SvRefundGcCloseFailed) };
            return false;
        }
        // Compared in minor units. For example, a preview of 1500 and a closure returning 1200
        // stop the refund with the amount-changed error.
        if (closed.RefundMinor != sv.PreviewMinor)
        {
            S = S with { Busy = false, Error = PosAppStrings.SvRefundAmountChanged };
            return false;
        }
        // Done is set only after a matching amount.
        sv.Done = mb ? PosAppStrings.SvRefundMbDone(closed.Label)
            : PosAppStrings.SvRefundGcDone(closed.Label);
        return true;
    }

    /// <summary>Текст блокировки возврата сертификата/абонемента.</summary>
    private static string SvBlockText(bool mb, StoredValueRefundBlock block)
        => block switch
        {
            StoredValueRefundBlock.NoLink => PosAppStrings.SvRefundBlockLoad,
            StoredValueRefundBlock.Offline => mb ? PosAppStrings.SvRefundMbBlockOffline
                : PosAppStrings.SvRefundGcBlockOffline,
            _ => mb ? PosAppStrings.SvRefundMbBlockExchange : PosAppStrings.SvRefundGcBlockExchange,
        };

    /// <summary>Сообщение отказа сервера по коду; неизвестный код — общий текст.</summary>
    private static string SvErrorText(bool mb, string? code, string fallback)
    {
        // Membership codes and gift-card codes are mapped separately; unknown or null codes fall
        // back to the caller's text.
        if (mb) return code switch
        {
            "held_by_visits" => PosAppStrings.SvRefundMbHeldByVisits,
            "nothing_left" => PosAppStrings.SvRefundMbNothingLeft,
            "price_unknown" => PosAppStrings.SvRefundMbPriceUnknown,
            "not_refundable" => PosAppStrings.SvRefundMbNotRefundable,
            "already_refunded" => PosAppStrings.SvRefundMbAlreadyRefunded,
            _ => fallback,
        };
        return code switch
        {
            "no_balance" => PosAppStrings.SvRefundGcNothingLeft,
            "giftcard_load_refund_via_issue" => PosAppStrings.SvRefundBlockLoad,
            _ => fallback,
        };
    }

    /// <summary>Вкладка продажи, в которой начинается обмен.</summary>
    public IPosTaking? Taking { get; set; }

    /// <summary>Обмен начат: перейти к продаже.</summary>
    public event Action? ExchangeStarted;

    // ------- Онлайн-заказы ----------------------------------------------------

    /// <summary>«Передать»: отметить выдачу заказа самовывоза в журнале заказа.</summary>
    public async Task MarkHandedOverAsync(OrderSummary o)
    {
        // Writes a handover action to the order journal and patches the order with a UTC timestamp
        // in round-trip ("O") format.
        var result = await _s.Controller.AppendPosLogAsync(_s.Monitor.OrderFolder(o.LocationId), o.OrderId, new JsonObject { ["action"] = "pickup_handover" },
            new JsonObject { ["handedOver"] = true,
                ["handedOverAt"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture) }, _s.Life);
        // The flash reports the append result; the monitor refresh below is not awaited.
        _s.ShowFlash(result.Success ? PosAppStrings.PosHandedOverToast : PosAppStrings.PosSaveError);
        _s.Monitor.RefreshAsync();
    }

    /// <summary>Подготовить возврат онлайн-заказа: найти чек продажи или записать его по заказу.</summary>
    public async Task<bool> RefundOnlineOrderAsync(OrderSummary o)
    {
        var loc = LocationId;
        // Loading is part of the guard because this method uses it as its own busy marker.
        if (loc == null || S.Busy || S.Loading) return false;
        S = S with { Loading = true, Error = null, Message = null };
        try
        {
            // The list already loaded is reused; only when none is loaded are receipts fetched.
            var receipts = S.Receipts ?? await _s.Controller.LoadReceiptsAsync(loc, _s.Life);
            // The first sale receipt carrying the order id wins; ids are compared
            // case-insensitively.
            var sale = receipts.FirstOrDefault(r =>
                r.Type == "sale"
                && string.Equals(r.OrderId, o.OrderId, StringComparison.OrdinalIgnoreCase));
            if (sale == null)
            {
                // Without a sale receipt one is recorded from the order details, so the refund has
                // a receipt to work on.
                var details = await _s.Orders.FetchOrderDetailsAsync(
                    _s.Monitor.OrderFolder(o.LocationId), o.OrderId, _s.Life);
                sale = await _s.Controller.RecordBackfillReceiptAsync(BackfillInput(loc, o, details), _s.Life);
                // The recorded receipt is put first only if the list does not already contain its
                // id, which avoids a duplicate entry.
                if (receipts.All(r => r.Id != sale.Id))
                    receipts = new[] { sale }.Concat(receipts).ToList();
            }
            // Opens the refund dialog on the sale in plain refund mode.
            S = S with { Loading = false, Receipts = receipts,
                RefundTarget = sale, RefundMode = RefundMode.Refund };
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "подготовка возврата онлайн-заказа", ex);
            // Any failure, including the no-active-items exception from BackfillInput, ends here
            // with both an error and a flash.
            S = S with { Loading = false, Error = PosAppStrings.PosRefundOrderPrepFailed };
            _s.ShowFlash(PosAppStrings.PosRefundOrderPrepFailed);
            return false;
        }
    }

    // Чек продажи по составу заказа: отменённые и отклонённые позиции отброшены,
    // итог = позиции − скидка + сервисный сбор + налог + чаевые + доставка + упаковка.
    private RecordReceiptInput BackfillInput(string loc, OrderSummary o, OrderFile file)
    {
        // Variant and add-on ids are shown by menu option name; an id with no known name is shown
        // as is.
        var optionNames = _s.Monitor.Orders.MenuNames.Options;
        var lines = file.Items.Where(i =>
        {
            // An item without a workflow status counts as new and is kept.
            var status = i.WorkflowStatus ?? "new";
            return status is not ("cancelled" or "rejected");
        }).ToList();
        // The exception is caught by RefundOnlineOrderAsync, so no empty receipt is recorded.
        if (lines.Count == 0) throw new InvalidOperationException("order has no active items");
        var items = lines.Select(item =>
        {
            // A zero or negative quantity is treated as 1 so the unit price division below stays
            // defined.
            var qty = item.Quantity > 0 ? item.Quantity : 1d;
            var lineTotal = CashShiftMath.Round2(item.TotalPrice);
            var noteParts = new List<string>();
            if (item.Variants is { Count: > 0 })
                noteParts.Add(string.Join(", ", item.Variants.Values.Select(id => optionNames.GetValueOrDefault(id) ?? id)));
            if (item.Addons is { Count: > 0 })
                noteParts.Add(string.Join(", ", item.Addons.Select(id => optionNames.GetValueOrDefault(id) ?? id)));
            // Unit price is derived from the line total. For example, total 10.00 and quantity 4
            // give unit 2.50.
            var unit = CashShiftMath.Round2(lineTotal / qty);
            // The last argument gets the unit price only for lines with a parent line id and a
            // positive unit; otherwise it is null.
            return new ReceiptItemInput(item.ItemId, item.ItemName ?? item.ItemId,
                noteParts.Count > 0 ? string.Join(" · ", noteParts) : null,
                qty, unit, lineTotal, null, null,
                string.IsNullOrWhiteSpace(item.ParentLineId) || unit <= 0 ? null : unit);
        }).ToList();
        // The subtotal is taken before the packaging line is added, so packaging never enters it.
        var subtotal = CashShiftMath.Round2(items.Sum(i => i.LineTotal));
        var discount = (file.DiscountAmount ?? 0d) + (file.CouponDiscount ?? 0d);
        // The service charge is computed on the subtotal after discount.
        var serviceFee = PayCalc.ServiceCharge(CashShiftMath.Round2(subtotal - discount), file.ServiceFee);
        var delivery = file.Delivery?.Fee ?? 0d;
        // The tax comes from the order's tax stamp; with no result it is 0.
        var tax = AddOnTax.OfStamp(file.Tax, subtotal, discount, serviceFee,
            file.Currency ?? Currency)?.Amount ?? 0;
        var currency = file.Currency ?? Currency;
        // Сбор за упаковку — отдельной строкой чека.
        if (file.PackagingFee?.Line() is { } svLine)
        {
            // The packaging line is added only when the fee yields a line and the fiscal
            // conversion returns an item.
            var svLabel = OrderPackagingFee.NameOf(file.PackagingFee, PosAppStrings.BillPackagingFee);
            var kktLine = new FiscalPackagingLine(svLabel, svLine.Item1,
                BillMoney.FromMinor(svLine.Item2, currency)).ReceiptItem();
            if (kktLine != null) items.Add(kktLine);
        }

        var packagingTotal = BillMoney.FromMinor(
            file.PackagingFee?.AmountMinorOrZero() ?? 0L, currency);
        // Example: subtotal 20, discount 2, service fee 1, tax 0, tip 3, delivery 5, packaging
        // 0.50 give a total of 27.50.
        var total = CashShiftMath.Round2(subtotal - discount + serviceFee + tax + file.TipAmount + delivery
            + packagingTotal);
        return new RecordReceiptInput
        {
            LocationId = loc,
            OrderId = o.OrderId,
            OrderNumber = o.OrderNumber != 0 ? o.OrderNumber.ToString(CultureInfo.InvariantCulture) : null,
            Items = items,
            Subtotal = subtotal,
            ServiceFee = CashShiftMath.Round2(serviceFee),
            Tip = CashShiftMath.Round2(file.TipAmount),
            Total = total,
            Currency = file.Currency ?? Currency,
            PayMethod = file.PaymentMethod switch
            {
                "cash" => ReceiptPayMethod.Cash,
                "card-on-delivery" => ReceiptPayMethod.Card,
                _ => ReceiptPayMethod.OnlineSettled,
            },
            Audit = _op.BuildAudit(null),
            TableLabel = _s.Controller.ReceiptTableLabel(file.QrCodeName ?? o.QrCodeName, file.QrCode ?? o.QrCode),
        };
    }

    /// <summary>
    /// A blank receipt location falls back to the current location, which can still be null.
    /// </summary>
    private string LocOf(Receipt rc) => string.IsNullOrWhiteSpace(rc.LocationId) ? LocationId! : rc.LocationId;

    // --------- Лояльность по чеку ---------

    /// <summary>
    /// Можно ли привязать гостя к чеку: у роли есть право привязки, чек подходит по условиям
    /// лояльности точки.
    /// </summary>
    public bool CanClaimLoyalty(Receipt rc) =>
        _s.Operator.Value.Permissions is { CanAttachGuest: true } &&
        LoyaltyClaim.ReceiptClaimable(rc.Type, rc.OrderId, rc.IssuedAt,
            _s.TakingSettings.LoyaltyOf(LocOf(rc)), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    /// <summary>Телефон гостя в формате E.164 из введённого текста; ошибка = null.</summary>
    public string? LoyaltyClaimPhone(Receipt rc, string text)
    {
        var loc = LocOf(rc);
        // A country hint is used only when the receipt belongs to the current location.
        var country = _s.CurrentLocation is { } cur && cur.Id == loc ? cur.Country : null;
        return LoyaltyClaim.PhoneE164(text, country);
    }

    /// <summary>
    /// Привязать гостя по телефону к заказу чека для начисления лояльности.
    /// </summary>
    public async Task ClaimLoyaltyAsync(Receipt rc, string phoneText)
    {
        var loc = LocOf(rc);
        // Claims need an order id, because the guest is attached to the order and not to the
        // receipt.
        if (loc == null || string.IsNullOrWhiteSpace(rc.OrderId) || S.Busy) return;
        var phone = LoyaltyClaimPhone(rc, phoneText);
        // An unparsable phone shows the phone-required text without calling the server.
        if (phone == null)
        {
            S = S with { Error = PosAppStrings.LoyaltyClaimErrPhoneRequired, Message = null };
            return;
        }
        S = S with { Busy = true, Error = null, Message = null, Warning = null };
        try
        {
            // A blank owner id is thrown as code "failed", which is not in the refusal table and
            // so shows the generic failure text.
            var owner = await _s.Auth.Sessions.CurrentOwnerIdAsync(_s.Life);
            if (string.IsNullOrWhiteSpace(owner)) throw new LoyaltyClaimException("failed");
            // The operator name is used when it is non-empty, otherwise the signed-in user's name.
            var staff = _s.Operator.Value.Operator?.Name is { Length: > 0 } n
                ? n : _s.Me.Value?.Name;
            var result = await new LoyaltyClaimClient(_s.Money).ClaimAsync(owner, loc, _s.Controller.OrderFolderOf(loc),
                rc.OrderId!, phone, staff, _s.Life);
            S = S with { Busy = false,
                Message = PosAppStrings.LoyaltyClaimDoneTitle + " · " + LoyaltyClaimResultText(result) };
        }
        catch (LoyaltyClaimException lx)
        {
            // The location's loyalty day count fills the too-old message.
            S = S with { Busy = false, Error = LoyaltyClaimRefusal(lx.Code,
                _s.TakingSettings.LoyaltyOf(loc).Days) };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "привязать гостя", ex);
            S = S with { Busy = false, Error = PosAppStrings.LoyaltyClaimErrFailed };
        }
    }

    /// <summary>Итог привязки: начисленные баллы/штампы или «ожидается».</summary>
    public static string LoyaltyClaimResultText(LoyaltyClaimResult r)
    {
        var earned = new List<string>();
        if (r.Points > 0) earned.Add(PosAppStrings.LoyaltyClaimEarnedPoints(r.Points));
        if (r.Stamps > 0) earned.Add(PosAppStrings.LoyaltyClaimEarnedStamps(r.Stamps));
        // Pending, or nothing earned, gives the pending text. For example, Points 5 and Stamps 2
        // list both; Points 0 and Stamps 0 give pending.
        return r.Pending || earned.Count == 0
            ? PosAppStrings.LoyaltyClaimPending
            : PosAppStrings.LoyaltyClaimEarned(string.Join(", ", earned));
    }

    /// <summary>Код отказа привязки → текст для интерфейса.</summary>
    public static string LoyaltyClaimRefusal(string code, int days) => code switch
    {
        "already_claimed" => PosAppStrings.LoyaltyClaimErrAlreadyClaimed,
        "guest_bound" => PosAppStrings.LoyaltyClaimErrGuestBound,
        "too_old" => PosAppStrings.LoyaltyClaimErrTooOld(days),
        "program_off" => PosAppStrings.LoyaltyClaimErrProgramOff,
        "claim_off" => PosAppStrings.LoyaltyClaimErrClaimOff,
        "not_realized" => PosAppStrings.LoyaltyClaimErrNotRealized,
        "reversed" => PosAppStrings.LoyaltyClaimErrReversed,
        "aggregator" => PosAppStrings.LoyaltyClaimErrAggregator,
        "no_items" => PosAppStrings.LoyaltyClaimErrNoItems,
        "not_found" => PosAppStrings.LoyaltyClaimErrNotFound,
        "phone_required" => PosAppStrings.LoyaltyClaimErrPhoneRequired,
        "forbidden" => PosAppStrings.LoyaltyClaimErrForbidden,
        _ => PosAppStrings.LoyaltyClaimErrFailed,
    };

    // --------- Перепечатка чека ---------

    /// <summary>Подписи бланка копии чека — по действующему языку интерфейса.</summary>
    private static ReceiptCopyLabels CopyLabels() => new(
        Header: PosAppStrings.ServiceCopyTitle,
        ReceiptNo: PosAppStrings.PosReceiptNumberLabel,
        OrderNo: PosAppStrings.BillOrderLabel,
        Date: PosAppStrings.BillPaperDate,
        Subtotal: PosAppStrings.BillSubtotal,
        ServiceFee: PosAppStrings.BillServiceFee,
        Tip: PosAppStrings.BillTip,
        Discount: PosAppStrings.BillDiscount,
        Total: PosAppStrings.BillTotal,
        RefundTotal: PosAppStrings.PosRefundTotal,
        Refund: PosAppStrings.PosRefund,
        Reason: PosAppStrings.ServiceCopyReason,
        Payment: PosAppStrings.PosPayment,
        PayCash: PosAppStrings.PosPaymentCash,
        PayCard: PosAppStrings.PosPaymentCard,
        PayOther: PosAppStrings.ServiceCopyPayOther,
        Change: PosAppStrings.ServiceCopyChange,
        NonFiscal: PosAppStrings.BillPaperNotFiscal);

    /// <summary>Подписи бланка копии на заданном языке.</summary>
    private static ReceiptCopyLabels CopyLabels(string lang)
    {
        // Looks up each label by key in the given language; the keys match the property names used
        // in the current-language overload.
        string T(string key) => PosAppStrings.Table.Get(key, lang);
        return new(
            Header: T("ServiceCopyTitle"),
            ReceiptNo: T("PosReceiptNumberLabel"),
            OrderNo: T("BillOrderLabel"),
            Date: T("BillPaperDate"),
            Subtotal: T("BillSubtotal"),
            ServiceFee: T("BillServiceFee"),
            Tip: T("BillTip"),
            Discount: T("BillDiscount"),
            Total: T("BillTotal"),
            RefundTotal: T("PosRefundTotal"),
            Refund: T("PosRefund"),
            Reason: T("ServiceCopyReason"),
            Payment: T("PosPayment"),
            PayCash: T("PosPaymentCash"),
            PayCard: T("PosPaymentCard"),
            PayOther: T("ServiceCopyPayOther"),
            Change: T("ServiceCopyChange"),
            NonFiscal: T("BillPaperNotFiscal"));
    }

    /// <summary>Копия чека на принтер счетов.</summary>
    public Task PrintCopyAsync(Receipt rc)
        => ReprintAsync(rc, string.IsNullOrWhiteSpace(rc.LocationId) ? LocationId : rc.LocationId);

    /// <summary>Копия последнего чека на принтер счетов.</summary>
    public Task PrintLastAsync() => LastCopyAsync(null, false);

    /// <summary>
    /// preApproval and approved let the KKT fallback pass its approval on, so ReprintAsync does not
    /// ask again.
    /// </summary>
    private async Task LastCopyAsync(ReceiptApproval? preApproval, bool approved)
    {
        var loc = LocationId;
        if (loc == null) return;
        // Only an open shift's id is passed on; without one, null is passed.
        var shiftId = _shift.State.Value.Current is { IsOpen: true } sh ? sh.Id : null;
        IReadOnlyList<Receipt> receipts;
        Receipt? last;
        try { receipts = await _s.Controller.LoadReceiptsAsync(loc, _s.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Error("receipts", "последний чек: загрузка чеков", e);
            _s.ShowFlash(PosAppStrings.ServiceLastReceiptLoadFailed);
            return;
        }
        // Последний чек открытой смены.
        last = ReceiptCopy.PickLast(receipts, null, null, shiftId);
        // A flash reports that there is nothing to copy, and no print job is sent.
        if (last == null)
        {
            _s.ShowFlash(PosAppStrings.ServiceLastReceiptNone);
            return;
        }
        await ReprintAsync(last, loc, preApproval, approved);
    }

    /// <summary>Копия последнего чека через ККТ; если ККТ не умеет — копия на принтер счетов.</summary>
    public async Task PrintKktCopyAsync()
    {
        var loc = LocationId;
        if (loc == null) return;
        ReceiptApproval? approval = null;
        // The approval is taken before the KKT call so that the fallback print can reuse it.
        if (_s.Operator.Value.Permissions?.ReprintNeedsApproval == true)
        {
            approval = await _op.RequestApprovalAsync(
                ApprovalKind.Reprint, PosAppStrings.ServiceKktCopy);
            if (approval == null) return;
        }
        switch (await _s.KktCopier.PrintLastAsync(loc, _s.Life))
        {
            // A KKT copy is recorded as a risk event with amount 0 and no receipt or order
            // details.
            case KktCopyOutcome.Printed:
                _s.ShowFlash(PosAppStrings.ServiceKktCopyDone);
                _s.Controller.RecordRisk("receipt_reprint", loc, 0, PosAppStrings.ServiceKktCopy, null, null, null, approval.ToTaking(), 0);
                break;
            case KktCopyOutcome.Unsupported:
                _s.ShowFlash(PosAppStrings.ServiceKktCopyFallback);
                await LastCopyAsync(approval, true);    // авторизация получена выше — не переспрашивать
                break;
            case KktCopyOutcome.Failed f:
                _s.ShowFlash(PosAppStrings.ServiceKktCopyFailed(
                    f.Reason == "offline" ? _s.PrecheckText().ReasonOffline : f.Reason));
                break;
        }
    }

    private async Task ReprintAsync(Receipt rc, string? loc,
        ReceiptApproval? preApproval = null, bool approved = false)
    {
        if (loc == null) return;
        // Used both as the approval prompt and as the risk-log parameter text.
        var reprintParams = $"{PosAppStrings.PosReceiptNumberLabel} {rc.Number}".Trim();
        var approval = preApproval;
        // Asked only when no approval was passed in and the role's permissions require one.
        if (!approved && _s.Operator.Value.Permissions?.ReprintNeedsApproval == true)
        {
            approval = await _op.RequestApprovalAsync(ApprovalKind.Reprint, reprintParams);
            if (approval == null) return;
        }
        // The issue time is read as UTC when it has no offset; an unparsable value leaves the copy
        // without a date.
        var dateText = DateTimeOffset.TryParse(rc.IssuedAt, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var issued)
            ? BillTime.Paper(issued) : null;
        // The current location's display name is used when it matches, otherwise the shift's
        // location name or an empty string.
        var locName = _s.CurrentLocation is { } cur && cur.Id == loc ? cur.DisplayName
            : _shift.State.Value.LocationName ?? "";
        var qr = await _s.Controller.LoyaltyClaimQrAsync(rc, loc, _s.TakingSettings.LoyaltyOf(loc), _s.Auth.Sessions.Brand.Domain, PosAppStrings.LoyaltyClaimQrCaption, _s.Life);
        // Второй язык чека точки — подписи и названия на двух языках.
        var second = ReceiptLang.Defaults(_s.Locale, _s.Controller.ViewFor(loc)?.ReceiptSecondLanguage).Second;
        // Without a second language only the current-language labels are used; otherwise both sets
        // are merged.
        var labels = second == null ? CopyLabels()
            : ReceiptCopy.DualLabels(CopyLabels(), CopyLabels(second));
        var doc = ReceiptCopy.Build(ReceiptCopy.WithSecondNames(rc, _s.Monitor.Orders.MenuNames, second),
            locName, labels, Currency, dateText, 42, qr);
        // Each print gets a new operation id derived from the receipt id.
        var outcome = await _s.SlipPrinter.PrintAsync(loc, doc,
            ReceiptCopy.NewOpId(rc.Id), _s.PrecheckText(), _s.Life);
        _s.ShowFlash(outcome switch
        {
            PrecheckOutcome.Queued => PosAppStrings.CashShiftPrintQueued,
            PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
            _ => PosAppStrings.CashShiftPrintedOk,
        });
        // Неудачная печать в журнал рисков не пишется.
        if (outcome is PrecheckOutcome.Failed) return;
        // The risk entry records the absolute receipt total together with receipt, order and
        // approval details.
        _s.Controller.RecordRisk("receipt_reprint", loc, Math.Abs(rc.Total),
            reprintParams, rc.OrderId, rc.OrderNumber, rc.Id, approval.ToTaking());
    }
}
