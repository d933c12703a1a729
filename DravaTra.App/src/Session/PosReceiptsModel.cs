/*
 * Backs the receipts page of a point-of-sale screen. It loads a location's receipts and its
 * unfinished refunds into an immutable UI record held in a StateCell, either as one flat list or
 * as a paged window over a disposable history snapshot, and it drives refunds, reprints and
 * loyalty claims from that state. Each action reads the current location, publishes a `with` copy
 * of the state (Busy or Loading first, then the result or an error text) and logs failures instead
 * of throwing; only cancellation escapes. In paged mode the snapshot, the pager and the refund
 * context are shared between calls, so every read or swap of them goes through a one-permit
 * semaphore. Confirming a refund follows a fixed order: open shift, stored-value preparation,
 * store credit, manager approval, stored-value closing, the controller refund, then a reread of
 * receipts and unfinished refunds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Sync;
using Garvora.UI.Localization;

namespace DravaTra.App.Session
{
    /// <summary>
    /// Модель страницы «Чеки». MVVM: модель независима от WPF, состояние
    /// отдаётся через StateCell.
    /// </summary>
    public sealed class PosReceiptsModel
    {
        private readonly PosSession _session;
        private readonly PosOperatorModel _operator;
        private readonly PosShiftModel _shift;
        /// <summary>
        /// True from OpenPagedAsync until ClosePaged. It makes reloads rebuild the pager page
        /// instead of rereading the flat registry list.
        /// </summary>
        private bool _paged;
        /// <summary>
        /// The history snapshot the pager reads. It is disposable, so it is only swapped and
        /// disposed while _historyGate is held, either in RefreshPagedAsync or in the background
        /// task started by ClosePaged.
        /// </summary>
        private ReceiptsHistory? _history;
        private ReceiptsPager? _pager;
        /// <summary>
        /// The refund context built from the snapshot for the sale open in the refund form. It is
        /// held here rather than in the UI record, and RefundBasis uses it only while its sale id
        /// still equals the refund target's id.
        /// </summary>
        private ReceiptRefundContext? _refundCtx;
        /// <summary>
        /// Has one permit, so it acts as an awaitable mutex. A snapshot is never disposed while a
        /// worker-thread call that took the gate is still reading it.
        /// </summary>
        private readonly SemaphoreSlim _historyGate;
        /// <summary>
        /// Set by OpenNetworkRefund to the other location's receipts. NetworkOrigin exposes it only
        /// while the refund target is still the first of those receipts.
        /// </summary>
        private DravaTra.Money.NetworkReturn.NetworkRefundOrigin? _network;

        public PosReceiptsModel(PosSession session, PosOperatorModel op, PosShiftModel shift)
        {
            // Starts in flat mode with empty UI records and a default filter. PageSize stays 100
            // until a caller sets it.
            _session = session; _operator = op; _shift = shift;
            State = new StateCell<ReceiptsUiState>(new ReceiptsUiState());
            Filter = new ReceiptFilter();
            Paged = new StateCell<ReceiptsPageUiState>(new ReceiptsPageUiState());
            _historyGate = new SemaphoreSlim(1, 1);
            PageSize = 100;
        }

        public StateCell<ReceiptsUiState> State { get; }
        /// <summary>
        /// Shorthand for the current UI record. Assigning it publishes a new record through the
        /// cell, so each change below replaces the whole record with a `with` copy.
        /// </summary>
        private ReceiptsUiState S { get => State.Value; set => State.Value = value; }
        /// <summary>
        /// Null when no location is selected. Most public actions return early on null or set a
        /// no-location error.
        /// </summary>
        private string? LocationId => _session.CurrentLocation?.Id;

        /// <summary>Валюта текущей точки.</summary>
        public string Currency => _session.CurrencyOf(LocationId);

        /// <summary>Кто ведёт возврат: оператор по PIN, иначе вошедший сотрудник; null — никто не известен.</summary>
        public string? OperatorName => _operator.Operator?.Name ?? _session.Me.Value?.Name;

        /// <summary>
        /// RefreshPagedAsync rebuilds pages with this filter. ApplyFilterAsync stores the new
        /// filter before resetting the pager, so a later refresh keeps it.
        /// </summary>
        public ReceiptFilter Filter { get; set; }

        /// <summary>
        /// Flat-mode load. It leaves paged mode, warms the location profile, reads unfinished
        /// refunds, reads receipts, publishes both, then resumes refunds the registry has already
        /// accepted. If the receipt read throws, Receipts becomes an empty list with the load
        /// error, but the unfinished list read just before is still shown and resumption still
        /// runs.
        /// </summary>
        public async Task LoadAsync()
        {
            var loc = LocationId;
            if (loc is null)
            {
                // Without a location only the error text changes. Loading is left as it was, so
                // the page is not switched into a loading state it never leaves.
                S = S with { Error = _session.NoLocationText(PosAppStrings.PosShiftNoLocation) };
                return;
            }
            // Closing paged mode first disposes the snapshot and resets the page record, so the
            // flat list is never shown beside a stale pager.
            if (_paged) ClosePaged();
            S = S with { Loading = true, Error = null, Message = null, Warning = null };
            // Профиль точки (лояльность): тихий отказ — ошибка только в лог.
            try
            {
                // The catch filters out cancellation, so a cancelled session lifetime ends
                // LoadAsync instead of being logged.
                await _session.TakingSettings.WarmAsync(loc, _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "профиль точки (лояльность)", e);
            }
            // Read before the receipts, so both lists are published in one state change below. On
            // a failed read this keeps the list already on screen.
            var unfinished = await UnfinishedOrLastAsync(loc);
            try
            {
                var list = await ReadRegistry(loc);
                S = S with { Loading = false, Receipts = list, Unfinished = unfinished };
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "загрузка чеков", e);
                S = S with { Loading = false, Receipts = [], Unfinished = unfinished,
                    Error = PosAppStrings.PosReceiptsLoadError };
            }
            // Runs after the list is published, so the page shows receipts while accepted refunds
            // are being completed.
            await ResumeAcceptedAsync(loc, unfinished);
        }

        /// <summary>The unfinished refunds of the location; when the read fails it is logged and the
        /// list shown so far stays.</summary>
        private async Task<IReadOnlyList<RefundSaga>> UnfinishedOrLastAsync(string loc)
        {
            // Captured before the await, so the fallback is the list that was on screen when the
            // read started.
            var last = S.Unfinished;
            try { return await _session.Controller.UnfinishedRefundsAsync(loc, _session.Life); }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "реестр возвратов", e);
                return last;
            }
        }

        /// <summary>Перечитать чеки после записи (плоский или страничный режим).</summary>
        public async Task RefreshAfterRecordAsync()
        {
            // Rereads in whichever mode is active. The paged branch takes its error from P.Error,
            // because RefreshPagedAsync writes failures into the page record instead of throwing.
            // The error is published once at the end together with Loading = false, so the cleared
            // messages stay cleared while the reread runs.
            var loc = LocationId;
            if (loc is null) return;
            S = S with { Loading = true, Error = null, Message = null, Warning = null };
            string? error = null;
            if (_paged)
            {
                await RefreshPagedAsync();
                error = P.Error;
            }
            else
            {
                try
                {
                    var list = await ReadRegistry(loc);
                    S = S with { Receipts = list };
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    _session.Log.Error("receipts", "перечитать чеки после записи", e);
                    error = PosAppStrings.PosReceiptsLoadError;
                }
            }
            // Unfinished refunds are reread after every record, because a refund just written may
            // have left a saga behind.
            var unfinished = await UnfinishedOrLastAsync(loc);
            S = S with { Loading = false, Unfinished = unfinished, Error = error };
            await ResumeAcceptedAsync(loc, unfinished);
        }

        /// <summary>Довести возвраты, уже принятые реестром, и перечитать
        /// список незавершённых.</summary>
        private async Task ResumeAcceptedAsync(string loc,
            IReadOnlyList<RefundSaga> unfinished)
        {
            // The controller is only called when at least one saga has RegistryAccepted set. With
            // none, the state is left untouched.
            if (!unfinished.Any(static x => x.RegistryAccepted)) return;
            await _session.Controller.ResumeAcceptedRefundsAsync(loc, _session.Life);
            // `with { }` copies the record, so setting Unfinished below does not change the record
            // already published. `S = s` then publishes the copy.
            var s = S with { };
            s.Unfinished = await _session.Controller.UnfinishedRefundsAsync(loc, _session.Life);
            S = s;
        }

        /// <summary>Продолжить незавершённый возврат.</summary>
        public async Task ContinueRefundAsync(RefundSaga saga)
        {
            // The Busy guard stops a second resume while one is running. The message is chosen
            // from r.Incomplete: false gives the done text, true gives the incomplete warning, and
            // a null result gives neither.
            var loc = LocationId;
            if (loc is null || S.Busy) return;
            S = S with { Busy = true, Error = null, Message = null, Warning = null };
            try
            {
                var r = await _session.Controller.ResumeRefundAsync(saga.Id, false, _session.Life);
                if (saga.Method == ReceiptPayMethod.Cash)
                    _ = _shift.RefreshAsync();
                S = S with { Busy = false,
                    Message = r is { Incomplete: false } ? PosAppStrings.PosRefundDone : null,
                    Warning = r is { Incomplete: true } ? PosAppStrings.WinRefundIncomplete : null };
            }
            catch (RefundUncertainException ex)
            {
                _session.Log.Warn("receipts", "возврат: реестр снова не ответил", ex);
                // Each handled failure clears Busy and sets its own error text. Cancellation is
                // not caught and skips the reload below.
                S = S with { Busy = false, Error = PosAppStrings.WinRefundUncertain };
            }
            catch (RefundExceedsException ex)
            {
                _session.Log.Warn("receipts", "возврат сверх остатка (продолжение)", ex);
                S = S with { Busy = false, Error = PosAppStrings.PosRefundExceeds };
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "продолжение возврата", e);
                S = S with { Busy = false, Error = PosAppStrings.PosSaveError };
            }
            // Runs after success and after each handled failure, so the lists show whatever the
            // controller recorded.
            await ReloadAsync(loc);
        }

        /// <summary>Откинуть незавершённый возврат.</summary>
        public async Task DiscardRefundAsync(RefundSaga saga)
        {
            var loc = LocationId;
            if (loc is null || S.Busy) return;
            // DiscardRefund is synchronous and reports failure as false. The error is shown, but
            // the lists are still reloaded.
            if (!_session.Controller.DiscardRefund(saga.Id))
                S = S with { Error = PosAppStrings.PosSaveError };
            await ReloadAsync(loc);
        }

        /// <summary>
        /// Reads the unfinished refunds and a fresh receipt list, then publishes both in one copied
        /// record, so the page never shows one list updated without the other.
        /// </summary>
        private async Task ReloadAsync(string loc)
        {
            var unfinished = await _session.Controller.UnfinishedRefundsAsync(loc, _session.Life);
            var s = S with { };
            s.Receipts = await FreshReceiptsAsync(loc);
            s.Unfinished = unfinished;
            S = s;
        }

        /// <summary>Свежий список чеков: в страничном режиме — пересборка
        /// страницы, иначе — чтение реестра (при сбое — прежний список).</summary>
        private async Task<IReadOnlyList<Receipt>> FreshReceiptsAsync(string loc)
        {
            // In paged mode the new page lands in P and the flat list is returned unchanged.
            // OpenPagedAsync sets that list to null, so in paged mode this normally hands back
            // null.
            if (_paged)
            {
                await RefreshPagedAsync();
                return S.Receipts;
            }
            // On a failed read the previous list is kept, or an empty one when nothing was loaded,
            // so a failed reread does not blank a list that was showing.
            try { return await ReadRegistry(loc); }
            catch (Exception e) when (e is not OperationCanceledException)
            { return S.Receipts ?? []; }
        }

        /// <summary>Состояние страничного вида «Чеки».</summary>
        public StateCell<ReceiptsPageUiState> Paged { get; }
        /// <summary>
        /// Shorthand for the page record. It follows the same whole-record replacement rule as S.
        /// </summary>
        private ReceiptsPageUiState P { get => Paged.Value; set => Paged.Value = value; }

        /// <summary>Чтение реестра точки (по умолчанию — Controller.LoadReceiptsAsync).</summary>
        internal Func<string, Task<IReadOnlyList<Receipt>>> ReadRegistry
        {
            // Defaults lazily to the controller's registry read on first use. Because of `??=`,
            // assigning null restores that default on the next read.
            get => _readRegistry ??= loc => _session.Controller.LoadReceiptsAsync(loc, _session.Life);
            set => _readRegistry = value;
        }
        private Func<string, Task<IReadOnlyList<Receipt>>>? _readRegistry;

        /// <summary>Снимок истории для страниц (по умолчанию — Controller.OpenReceiptsHistoryAsync).</summary>
        internal Func<string, Task<ReceiptsHistory>> OpenSnapshot
        {
            // Same lazy default as ReadRegistry, here for opening a history snapshot. Assigning
            // null brings the controller call back.
            get => _openSnapshot ??= loc => _session.Controller.OpenReceiptsHistoryAsync(loc, _session.Life);
            set => _openSnapshot = value;
        }
        private Func<string, Task<ReceiptsHistory>>? _openSnapshot;

        /// <summary>Размер страницы (окна).</summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Switches to paged mode. It clears the flat list (Receipts = null), marks both records as
        /// loading, warms the profile, reads unfinished refunds and builds the first page. The page
        /// error is then copied into S.Error.
        /// </summary>
        public async Task OpenPagedAsync()
        {
            var loc = LocationId;
            if (loc is null)
            {
                S = S with { Error = _session.NoLocationText(PosAppStrings.PosShiftNoLocation) };
                return;
            }
            // The flag is set before the first await, so reloads that start during this call
            // already take the paged branch.
            _paged = true;
            S = S with { Loading = true, Error = null, Message = null, Warning = null,
                Receipts = null };
            P = P with { Loading = true, Error = null };
            try
            {
                await _session.TakingSettings.WarmAsync(loc, _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "профиль точки (лояльность)", e);
            }
            var unfinished = await UnfinishedOrLastAsync(loc);
            await RefreshPagedAsync();
            // P.Error is null when the page was built, so a successful open also clears any older
            // page error from S.
            S = S with { Loading = false, Unfinished = unfinished, Error = P.Error };
            await ResumeAcceptedAsync(loc, unfinished);
        }

        /// <summary>
        /// Пересобрать страницу реестра под гейтом истории: новый снимок
        /// заменяет прежний (прежний освобождается), контекст открытой формы
        /// возврата переносится на новый снимок.
        /// </summary>
        private async Task RefreshPagedAsync()
        {
            var loc = LocationId;
            if (loc is null) return;
            // Waits with the session token. A cancelled wait throws before the try block, so no
            // Release runs for a permit that was never taken.
            await _historyGate.WaitAsync(_session.Life);
            try
            {
                P = P with { Loading = true, Error = null };
                // The snapshot may be null. In that case the pager becomes null and the page is
                // replaced by an empty one below.
                var fresh = await OpenSnapshot(loc);
                var old = _history;
                _history = fresh;
                _pager = fresh is null ? null : new ReceiptsPager(fresh, PageSize);
                // The old snapshot is disposed only after both fields point at the new one, and
                // while this method still holds the gate, so no gated reader is using it.
                old?.Dispose();
                var held = _refundCtx;
                if (held is not null)
                {
                    // The held context survives only if the refund form still targets its sale.
                    // When it matches and a new snapshot exists, the context is rebuilt from that
                    // snapshot on a worker thread; a null result keeps the old context. When the
                    // new snapshot is null, the old context is kept unchanged.
                    if (S.RefundTarget?.Id != held.Sale.Id)
                        _refundCtx = null;
                    else if (fresh is not null)
                        _refundCtx = await Task.Run(() => fresh.RefundContext(held.Sale.Id),
                            _session.Life) ?? held;
                }
                if (_pager is null)
                {
                    // Replaces the whole page record with empty items. Total, PayModes and the
                    // window position of the previous page are not carried over.
                    P = new ReceiptsPageUiState { Items = [] };
                    return;
                }
                var pager = _pager;
                var filter = Filter;
                // Reset, Count and PayModes read the snapshot, so they run on a worker thread. The
                // pager and filter were copied into locals under the gate, and the lambda works
                // only on those copies.
                var (count, modes) = await Task.Run(() =>
                {
                    pager.Reset(filter);
                    return (pager.History.Count(), pager.History.PayModes(filter.Pay));
                }, _session.Life);
                // Snapshot copies the pager's window and selection onto the current page record.
                // The total count and pay modes for the active filter are then added.
                P = Snapshot(pager) with { Total = count, PayModes = modes };
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "загрузка чеков (страницы)", e);
                // Keeps the rows already shown, or an empty array when there were none, so a
                // failed refresh leaves the last page visible together with the error.
                P = P with { Loading = false, Items = P.Items ?? Array.Empty<ReceiptSummary>(),
                    Error = PosAppStrings.PosReceiptsLoadError };
            }
            finally { _historyGate.Release(); }
        }

        /// <summary>Фильтр страницы: сброс окна и список способов оплаты
        /// под новый фильтр.</summary>
        public Task ApplyFilterAsync(ReceiptFilter filter)
        {
            // The filter is stored even when no pager exists (OnPagerAsync then does nothing), so
            // the next RefreshPagedAsync still applies it.
            Filter = filter;
            return OnPagerAsync(pager =>
            {
                pager.Reset(filter);
                // The pay modes returned here replace P.PayModes. LoadMore, LoadPrevious and
                // Select return null, and OnPagerAsync then keeps the modes already shown.
                return pager.History.PayModes(filter.Pay);
            });
        }

        /// <summary>«Загрузить ещё»: следующее окно.</summary>
        public Task LoadMoreAsync() =>
            OnPagerAsync(pager =>
            {
                pager.LoadMore();
                return null;
            });

        /// <summary>Предыдущее окно.</summary>
        public Task LoadPreviousAsync() =>
            OnPagerAsync(pager =>
            {
                pager.LoadPrevious();
                return (List<string>?)null;
            });

        /// <summary>Выбор строки окна; возвращает выбранный чек (null — нет).</summary>
        public async Task<Receipt?> SelectAsync(string receiptId)
        {
            // Returns P.Selected after the gated work. When there is no snapshot, or the selection
            // failed, the page record is not replaced, so this is whatever selection the page
            // already held.
            await OnPagerAsync(pager =>
            {
                pager.Select(receiptId);
                return null;
            });
            return P.Selected;
        }

        /// <summary>
        /// Открыть форму возврата со страницы реестра: контекст возврата
        /// строится по текущему снимку истории и держится здесь, не в UiState.
        /// </summary>
        public async Task OpenRefundAsync(string saleId, RefundMode mode)
        {
            // ctx stays null when there is no snapshot (OnHistoryAsync returns at once), when the
            // read throws, or when RefundContext returns null. In each case the page error, or the
            // generic load error, is shown and the form stays closed.
            ReceiptRefundContext? ctx = null;
            await OnHistoryAsync(h => ctx = h.RefundContext(saleId));
            if (ctx is null)
            {
                S = S with { Error = P.Error ?? PosAppStrings.PosReceiptsLoadError };
                return;
            }
            // A school receipt sets its own error text and leaves the form closed.
            if (SchoolRefundBlocked(ctx.Sale)) return;
            // The context is stored before the state changes, so RefundBasis already has it when
            // the form reacts to the new target.
            _refundCtx = ctx;
            S = S with { RefundTarget = ctx.Sale, RefundMode = mode, Error = null, Message = null };
        }

        /// <summary>Чеки, по которым считается остаток к возврату: чек соседа
        /// (возврат по сети), контекст страницы или плоский список.</summary>
        public IReadOnlyList<Receipt> RefundBasis(Receipt target)
        {
            // Checked in order: the network origin if its first receipt is the target, then the
            // paged context if its sale is the target, then the flat list. After
            // OpenNetworkRefund, for example, the target's id equals network.Receipts[0].Id, so
            // remaining quantities are counted against the other location's receipts.
            var network = NetworkOrigin;
            if (network is not null && network.Receipts[0].Id == target.Id)
                return network.Receipts;
            var ctx = _refundCtx;
            if (ctx is not null && ctx.Sale.Id == target.Id)
                return ctx.Basis;
            // Empty when no flat list is loaded. This is the usual case in paged mode, which
            // clears Receipts.
            return S.Receipts ?? [];
        }

        /// <summary>Выйти из страничного режима; снимок освобождается под гейтом.</summary>
        public void ClosePaged()
        {
            // Synchronous, so the fields are cleared at once and disposal is left to a background
            // task that waits for the gate. A refresh or pager call that already holds the gate
            // finishes with the snapshot before it is disposed.
            _paged = false;
            _refundCtx = null;
            _pager = null;
            var h = _history;
            _history = null;
            if (h is not null)
            {
                _ = Task.Run(async () =>
                {
                    // Waits without a token, so the snapshot is disposed even after the session
                    // lifetime has been cancelled.
                    await _historyGate.WaitAsync();
                    try { h.Dispose(); }
                    finally { _historyGate.Release(); }
                });
            }
            // Resets the page record to defaults, so a later OpenPagedAsync starts from an empty
            // page.
            P = new ReceiptsPageUiState();
        }

        /// <summary>
        /// Runs the pager work on a worker thread under the gate and computes the next page record
        /// there. The record is published afterwards, and only if the gated call did not record an
        /// error. A null result from the work keeps the current PayModes.
        /// </summary>
        private async Task OnPagerAsync(Func<ReceiptsPager, IReadOnlyList<string>?> work)
        {
            ReceiptsPageUiState? next = null;
            await OnHistoryAsync(_ =>
            {
                var pager = _pager;
                if (pager is null) return;
                var modes = work(pager);
                next = Snapshot(pager) with { PayModes = modes ?? P.PayModes };
            });
            // OnHistoryAsync clears Error before the work runs, so a non-null error here means the
            // work failed and the computed page is dropped.
            if (next is not null && P.Error is null)
                P = next;
        }

        /// <summary>
        /// The first check, without the gate, avoids waiting when there is no snapshot. The second
        /// check, under the gate, catches a ClosePaged that ran during the wait. The work runs on a
        /// worker thread with the session token. Failures go to the log and the page record;
        /// cancellation propagates.
        /// </summary>
        private async Task OnHistoryAsync(Action<ReceiptsHistory> work)
        {
            if (_history is null) return;
            await _historyGate.WaitAsync(_session.Life);
            try
            {
                var h = _history;
                if (h is null) return;
                P = P with { Loading = true, Error = null };
                await Task.Run(() => work(h), _session.Life);
                P = P with { Loading = false };
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "история чеков (страница)", e);
                P = P with { Loading = false, Error = PosAppStrings.PosReceiptsLoadError };
            }
            finally { _historyGate.Release(); }
        }

        /// <summary>
        /// Copies the pager's window, position, paging flags, selection and filter onto the current
        /// page record and forces Loading to false. Total and PayModes are left as they were.
        /// </summary>
        private ReceiptsPageUiState Snapshot(ReceiptsPager p) =>
            P with
            {
                Loading = false, Items = p.Window, WindowStart = p.WindowStart,
                HasMore = p.HasMore, HasPrevious = p.HasPrevious,
                Selected = p.Selected, Filter = p.Filter
            };

        /// <summary>Открыть форму возврата по чеку из плоского списка.</summary>
        public void OpenRefund(Receipt receipt, RefundMode mode)
        {
            // Opens the form from the flat list. A paged context is kept only if it belongs to the
            // same sale, and the network origin is always cleared, so RefundBasis counts against
            // the flat list or that matching context.
            if (SchoolRefundBlocked(receipt)) return;
            if (_refundCtx is { } ctx && ctx.Sale.Id != receipt.Id)
                _refundCtx = null;
            _network = null;
            S = S with { RefundTarget = receipt, RefundMode = mode, Error = null, Message = null };
        }

        public void CloseRefund()
        {
            // Clears both contexts, so a later RefundBasis call cannot pick up a stale origin or
            // sale context.
            _refundCtx = null;
            _network = null;
            S = S with { RefundTarget = null, Error = null, Message = null };
        }

        /// <summary>Подтвердить возврат строками чека.</summary>
        /// <param name="qtyByIdx">Ручной выбор: индекс строки чека → количество к возврату.</param>
        /// <param name="full">Возврат целиком на весь остаток.</param>
        /// <param name="reason">Причина.</param>
        /// <param name="method">Как вернули: наличными или на карту.</param>
        /// <param name="restock">Восстановить остаток на точке? Нет — списать как брак.
        /// <c>null</c> — вопрос не задавался.</param>
        /// <param name="email">Адрес для подарочного кредита (возврат на депозит); пусто — без письма.</param>
        public async Task ConfirmRefundAsync(IReadOnlyDictionary<int, double>? qtyByIdx, bool full,
            string? reason, ReceiptPayMethod method, bool? restock, string? email = null)
        {
            // The early checks return before Busy is set and leave the form open with only an
            // error text. A refund needs a target, a location, an idle page and an open shift,
            // whose Id is passed to the controller.
            var target = S.RefundTarget;
            var loc = LocationId;
            if (target == null || loc == null || S.Busy) return;
            var shift = _shift.State.Value.Current;
            if (shift is not { IsOpen: true })
            {
                S = S with { Error = PosAppStrings.PosShiftRequired };
                return;
            }
            // A null or empty selection is rejected even when full is true, with the
            // nothing-to-refund error.
            if (qtyByIdx is not { Count: > 0 })
            {
                S = S with { Error = PosAppStrings.PosRefundNothing };
                return;
            }
            // Сертификат/абонемент — свой шаг: план возврата из остатка.
            var exchange = S.RefundMode == RefundMode.Exchange;
            // A null result means the receipt was blocked, nothing was left, the preview failed or
            // the cashier declined; each of these already set its own state. A result whose Kind
            // is null means an ordinary receipt.
            var prep = await PrepareStoredValueRefundAsync(target, loc, exchange);
            if (prep == null) return;                         // блокирован / пусто / отменено
            // For a certificate or membership, the plan's lines and full flag replace the
            // cashier's selection.
            if (prep.Plan is { } svPlan)
            {
                qtyByIdx = svPlan.Lines;
                full = svPlan.Full;
            }

            // Подарочный кредит: проверка, e-mail и подтверждение суммы — до проведения.
            DravaTra.Money.StoreCredit.StoreCreditRequest? credit = null;
            // Giftcard as the method means a store-credit refund. Its checks, e-mail and
            // confirmation happen before anything is recorded, and a null result stops the refund.
            if (method is ReceiptPayMethod.Giftcard)
            {
                credit = await PrepareStoreCreditAsync(target, qtyByIdx, full, email);
                if (credit == null) return;
            }

            // Без права на возврат — подтверждение менеджера.
            ReceiptApproval? approval = null;
            // Approval is asked only when Permissions exists and CanVoid is false. If Permissions
            // is null, the pattern does not match and no approval is requested. A declined
            // approval returns with no change.
            if (_session.Operator.Value.Permissions is { CanVoid: false })
            {
                approval = await _operator.RequestApprovalAsync(
                    ApprovalKind.Refund, $"#{target.Number}");
                if (approval == null) return;
            }
            // Busy is set only after all dialogs, so a cancelled dialog never leaves the page
            // busy.
            S = S with { Busy = true, Error = null, Message = null, Warning = null };
            try
            {
                // Сертификат/абонемент закрывается до проведения возврата.
                var closed = await CloseStoredValueAsync(target, loc, prep);
                if (!closed) return;
                // A blank or whitespace reason is sent as null; any other reason is trimmed.
                var trimmedReason = string.IsNullOrWhiteSpace(reason) ? null : reason!.Trim();
                // True when RefundStateOf, taken over the same basis the form uses, returns
                // anything other than its default value.
                var partlyRefunded = ReceiptsMath.RefundStateOf(target, RefundBasis(target)) != default;
                // `restock is false ? false : null` sends false only for an explicit "no". Both
                // true and an unasked question (null) are sent as null.
                var outcome = await _session.Controller.RefundReceiptAsync(loc, shift.Id, target.Id, qtyByIdx, full, trimmedReason, method,
                    _operator.BuildAudit(approval), restock is false ? false : null, _session.Life, target, partlyRefunded,
                    credit);
                var refund = outcome.Refund;
                var fiscal = outcome.Fiscal;
                if (method == ReceiptPayMethod.Cash) _ = _shift.RefreshAsync();
                // If the receipt's order is in the monitor's list (ids compared ignoring case), a
                // refund entry is appended to that order's POS log without awaiting. A full refund
                // also sends a paymentStatus patch. Math.Abs keeps the logged amount positive
                // whatever sign the refund total has.
                if (target.OrderId is { } oid
                    && _session.Monitor.Orders.Orders.FirstOrDefault(o => string.Equals(o.OrderId, oid, StringComparison.OrdinalIgnoreCase)) is Garvora.Core.Models.OrderSummary sum)
                    _ = _session.Controller.AppendPosLogAsync(_session.Monitor.OrderFolder(sum.LocationId), sum.OrderId,
                        new JsonObject { ["action"] = "refund", ["receiptId"] = refund.Id,
                            ["amount"] = Math.Abs(refund.Total) },
                        full ? new JsonObject { ["paymentStatus"] = "refunded" } : null, _session.Life);
                // Appends the fiscal message after a separator when a fiscal result exists;
                // otherwise adds nothing.
                var flashTail = fiscal != null ? " · " + _session.Controller.FiscalFlashMessage(fiscal) : "";
                IReadOnlyList<Receipt> receipts;
                try
                {
                    // Rereads the flat list straight from the controller. On failure the current
                    // list, or an empty array, is kept, so a successful refund is still reported.
                    receipts = await _session.Controller.LoadReceiptsAsync(loc, _session.Life);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    receipts = S.Receipts ?? Array.Empty<Receipt>();
                }
                var unfinished = await UnfinishedOrLastAsync(loc);
                // The message is the exchange text for an exchange; otherwise the stored-value
                // done text if one was set, else the generic done text; the fiscal tail is
                // appended in both cases. Clearing RefundTarget closes the form.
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
                    taking.StartExchange(refund.Id);
                    S = new ReceiptsUiState();
                    ExchangeStarted?.Invoke();
                }
                // Runs after the state update, so the store-credit message replaces the generic
                // done text.
                if (credit != null) StoreCreditDone(outcome);
            }
            // Реестр не ответил: возврат ждёт повтора — подтянуть реестр ждущих возвратов.
            catch (RefundUncertainException ex)
            {
                _session.Log.Warn("receipts", "возврат: реестр не ответил", ex);
                // An uncertain refund closes the form and rereads unfinished refunds, so the
                // waiting saga appears in the list.
                S = S with { Busy = false, RefundTarget = null, Error = PosAppStrings.WinRefundUncertain };
                S = S with { Unfinished = await UnfinishedOrLastAsync(loc) };
            }
            catch (RefundExceedsException ex)
            {
                _session.Log.Warn("receipts", "возврат сверх остатка", ex);
                // Here RefundTarget is left as it was, so the form stays open with the error.
                S = S with { Busy = false, Error = PosAppStrings.PosRefundExceeds };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "возврат", ex);
                S = S with { Busy = false, Error = PosAppStrings.PosSaveError };
            }
        }

        /// <summary>Возврат на карту через терминал: подтверждение кассира,
        /// команда фискальному мосту; неизвестный исход — ручное подтверждение.</summary>
        private async Task<bool> TerminalRefundAsync(Receipt target, string loc, string transactionId,
            IReadOnlyDictionary<int, double> qtyByIdx, bool full, ReceiptApproval? approval)
        {
            // Converts the absolute refund total to minor units with AwayFromZero. A total of
            // -0.125 gives 0.125 × 100 = 12.5, which rounds to 13 (ToEven would give 12). A result
            // of zero or less sends nothing and counts as success.
            var t = PosFiscalOpsTexts.For(_session.Locale);
            var all = RefundBasis(target);
            var refunded = ReceiptsMath.RefundStateOf(target, all) != default;
            var minor = (long)Math.Round(
                Math.Abs(ReceiptsMath.RefundTotal(target, qtyByIdx, full, refunded)) * 100d,
                MidpointRounding.AwayFromZero);
            if (minor <= 0) return true;
            var amount = OrderDisplay.FormatPrice(minor / 100d, target.Currency ?? _session.CurrencyOf(loc));
            // With no confirmation callback, or a declined dialog, the method returns false and no
            // command is sent.
            var ask = AskConfirm;
            if (ask is null || !await ask(t.CardRefundTitle,
                    t.CardRefundBody.Replace("{amount}", amount, StringComparison.Ordinal), t.CardRefundOk))
                return false;
            // seq counts the receipts in the basis whose OriginalReceiptId is the target, plus
            // one. With two earlier refunds of the receipt, seq is 3 and the op id ends in
            // "-3_terminal", so each refund of one receipt gets its own op id.
            var seq = all.Count(r => r.OriginalReceiptId == target.Id) + 1;
            var body = new JsonObject
            {
                ["opId"] = $"refund-{target.Id}-{seq}_terminal",
                ["transactionId"] = transactionId,
                ["amountMinor"] = minor,
            };
            // Auth data is sent only with an approval. The ticket is added only when it is
            // non-empty.
            JsonObject? auth = approval is null ? null : new JsonObject { ["bySub"] = approval.BySub };
            if (approval?.Ticket is { Length: > 0 } ticket)
                auth!["ticket"] = ticket;
            S = S with { Busy = true, Error = null, Message = null, Warning = null };
            FiscalOpResult result;
            try
            {
                result = await _session.FiscalOps.SendAsync(FiscalCommand.TerminalRefund, loc, body, true,
                    auth, _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // A thrown send is turned into an Unknown result via the local path, so it reaches
                // the manual-confirmation dialog instead of escaping.
                result = new FiscalOpResult.Unknown(e.Message, FiscalOpVia.Local);
            }
            S = S with { Busy = false };
            _session.Log.Info("receipts",
                $"возврат на карту {body["opId"]}: {result.GetType().Name}{(result.ErrorText is { } err ? " — " + err : "")}");
            if (result is FiscalOpResult.Ok) return true;
            // A refusal with any code other than the two listed shows the error and returns false.
            // Those two codes, like Unknown, fall through to the manual-confirmation dialog.
            if (result is FiscalOpResult.Refused refused
                && refused.Code is not ("bridge_offline" or "unknown_command"))
            {
                S = S with { Error = t.CardRefundFailed + ": " + refused.Error };
                return false;
            }
            // ask cannot be null here, because a null callback already returned false above.
            return await ask(t.CardRefundUnknownTitle, t.CardRefundUnknownBody, t.CardRefundManual);
        }

        /// <summary>Диалог подтверждения (заголовок, текст, кнопка).</summary>
        public Func<string, string, string, Task<bool>>? AskConfirm { get; set; }

        /// <summary>Подготовка возврата сертификата/абонемента.</summary>
        private sealed class StoredValuePrep
        {
            /// <summary>
            /// Kind null means the receipt is not a certificate or membership. Done is the only
            /// settable member: CloseStoredValueAsync fills it, and ConfirmRefundAsync reads it for
            /// the message.
            /// </summary>
            public StoredValueKind? Kind { init; get; }
            public StoredValueRefundPlan? Plan { init; get; }
            public IReadOnlyDictionary<int, double> Remaining { init; get; } = new Dictionary<int, double>();
            public long PreviewMinor { init; get; }
            public string? Done { set; get; }
        }

        /// <summary>
        /// Returns an empty prep for ordinary receipts. Otherwise it checks the block rules (cloud
        /// reachability, exchange mode), computes the remaining quantity per line, asks the
        /// controller for a preview quote and builds a plan from the quoted amount. The cashier is
        /// asked to confirm unless the quote is marked Duplicate.
        /// </summary>
        private async Task<StoredValuePrep?> PrepareStoredValueRefundAsync(
            Receipt target, string loc, bool exchange)
        {
            var kind = StoredValueRefund.KindOf(target);
            if (kind is null) return new StoredValuePrep();
            var mb = kind is StoredValueKind.Membership;
            if (StoredValueRefund.Block(kind, _session.CloudReachable(), exchange)
                is { } block)
            {
                S = S with { Error = SvBlockText(mb, block) };
                return null;
            }
            // Remaining quantities are counted against RefundBasis, so network and paged contexts
            // are honoured here too.
            var remaining = ReceiptsMath.RemainingByLine(target, RefundBasis(target));
            S = S with { Busy = true, Error = null, Message = null };
            StoredValueRefundQuote pv;
            try
            {
                pv = await _session.Controller.StoredValueRefundAsync(
                    loc, target, kind, remaining, preview: true, _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Warn("receipts", "возврат сертификата/абонемента: превью", e);
                // A StoredValueRefundException code is mapped by SvErrorText. Other exceptions, or
                // unmapped codes, get the preview-failed text for the kind.
                S = S with { Busy = false, Error = SvErrorText(mb,
                    (e as StoredValueRefundException)?.Code,
                    mb ? PosAppStrings.SvRefundMbPreviewFailed : PosAppStrings.SvRefundGcPreviewFailed) };
                return null;
            }
            S = S with { Busy = false };
            var plan = StoredValueRefund.Plan(target, remaining, pv.RefundMinor);
            // A null plan means nothing is left to refund; no confirmation is asked.
            if (plan is null)
            {
                S = S with { Error = mb ? PosAppStrings.SvRefundMbNothingLeft
                                        : PosAppStrings.SvRefundGcNothingLeft };
                return null;
            }
            // A Duplicate quote skips the confirmation dialog, but the prep is still returned and
            // the refund goes ahead.
            if (!pv.Duplicate)
            {
                var ask = AskConfirm;
                if (ask is null) return null;
                var amount = OrderDisplay.FormatPrice(plan.AmountMajor,
                    target.Currency ?? Currency);
                string num = target.Number.ToString(
                    System.Globalization.CultureInfo.InvariantCulture);
                var msg = mb
                    ? PosAppStrings.SvRefundMbConfirmMessage(amount, num, pv.Label)
                    : PosAppStrings.SvRefundGcConfirmMessage(amount, num, pv.Label);
                // For a partial plan, the message also gives the full receipt total.
                if (StoredValueRefund.Partial(plan, target))
                {
                    var total = OrderDisplay.FormatPrice(target.Total, target.Currency ?? Currency);
                    msg += mb ? PosAppStrings.SvRefundMbConfirmPartial(total)
                              : PosAppStrings.SvRefundGcConfirmPartial(total);
                }
                if (!await ask(mb ? PosAppStrings.SvRefundMbConfirmTitle
                                  : PosAppStrings.SvRefundGcConfirmTitle,
                        msg, PosAppStrings.SvRefundConfirmOk))
                    return null;
            }
            return new StoredValuePrep
            {
                Kind = kind, Plan = plan, Remaining = remaining, PreviewMinor = pv.RefundMinor
            };
        }

        /// <summary>
        /// Makes the final, non-preview call with the same remaining quantities. Its amount must
        /// equal the preview exactly: a preview of 5000 minor and a final 4800 gives the
        /// amount-changed error, and the controller refund is not run.
        /// </summary>
        private async Task<bool> CloseStoredValueAsync(Receipt target, string loc,
            StoredValuePrep sv)
        {
            var kind = sv.Kind;
            // An ordinary receipt has nothing to close.
            if (kind is null) return true;
            var mb = kind is StoredValueKind.Membership;
            StoredValueRefundQuote fin;
            try
            {
                fin = await _session.Controller.StoredValueRefundAsync(
                    loc, target, kind, sv.Remaining, preview: false, _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Warn("receipts", "возврат сертификата/абонемента: закрытие", e);
                S = S with { Busy = false, Error = SvErrorText(mb,
                    (e as StoredValueRefundException)?.Code,
                    mb ? PosAppStrings.SvRefundMbCloseFailed : PosAppStrings.SvRefundGcCloseFailed) };
                return false;
            }
            if (fin.RefundMinor != sv.PreviewMinor)
            {
                S = S with { Busy = false, Error = PosAppStrings.SvRefundAmountChanged };
                return false;
            }
            sv.Done = mb ? PosAppStrings.SvRefundMbDone(fin.Label)
                         : PosAppStrings.SvRefundGcDone(fin.Label);
            return true;
        }

        /// <summary>
        /// Load has one text for both kinds, and Offline picks a text by kind. Every other block
        /// value falls to the exchange texts.
        /// </summary>
        private static string SvBlockText(bool mb, StoredValueRefundBlock block) => block switch
        {
            StoredValueRefundBlock.Load => PosAppStrings.SvRefundBlockLoad,
            StoredValueRefundBlock.Offline =>
                mb ? PosAppStrings.SvRefundMbBlockOffline : PosAppStrings.SvRefundGcBlockOffline,
            _ => mb ? PosAppStrings.SvRefundMbBlockExchange : PosAppStrings.SvRefundGcBlockExchange
        };

        /// <summary>
        /// Codes are mapped per kind. (false, "nothing_left") gets the fallback, because only the
        /// membership side maps that code; a null or unknown code also gets the fallback.
        /// </summary>
        private static string SvErrorText(bool mb, string? code, string fallback) =>
            (mb, code) switch
            {
                (true, "held_by_visits") => PosAppStrings.SvRefundMbHeldByVisits,
                (true, "nothing_left") => PosAppStrings.SvRefundMbNothingLeft,
                (true, "price_unknown") => PosAppStrings.SvRefundMbPriceUnknown,
                (true, "not_refundable") => PosAppStrings.SvRefundMbNotRefundable,
                (true, "already_refunded") => PosAppStrings.SvRefundMbAlreadyRefunded,
                (false, "no_balance") => PosAppStrings.SvRefundGcNothingLeft,
                (false, "giftcard_load_refund_via_issue") => PosAppStrings.SvRefundBlockLoad,
                _ => fallback
            };

        /// <summary>
        /// Needed for exchanges. Without it, ConfirmRefundAsync does not start a new sale.
        /// </summary>
        public IPosTaking? Taking { get; set; }

        /// <summary>
        /// Raised after the page record has been reset for an exchange.
        /// </summary>
        public event Action? ExchangeStarted;

        /// <summary>«Выдал»: запись в POS-журнал заказа, тост об исходе,
        /// обновление монитора заказов.</summary>
        public async Task MarkHandedOverAsync(Garvora.Core.Models.OrderSummary o)
        {
            // Appends a handover entry and a patch whose timestamp is UTC in the round-trip "O"
            // format. The toast depends on whether the append was acknowledged. The monitor
            // refresh is not awaited.
            var acked = await _session.Controller.AppendPosLogAsync(
                _session.Monitor.OrderFolder(o.LocationId), o.OrderId,
                new System.Text.Json.Nodes.JsonObject { ["action"] = "pickup_handover" },
                new System.Text.Json.Nodes.JsonObject
                {
                    ["handedOver"] = true,
                    ["handedOverAt"] = DateTimeOffset.UtcNow.ToString(
                        "O", System.Globalization.CultureInfo.InvariantCulture),
                }, _session.Life);
            _session.ShowFlash(acked
                ? PosAppStrings.PosHandedOverToast
                : PosAppStrings.PosSaveError);
            _session.Monitor.RefreshAsync();
        }

        /// <summary>Возврат онлайн-заказа: найти чек продажи заказа, а если его
        /// нет — записать чек по файлу заказа, и открыть форму возврата.</summary>
        public async Task<bool> RefundOnlineOrderAsync(Garvora.Core.Models.OrderSummary o)
        {
            // Busy and Loading guard against overlap, and Loading is set before branching. When a
            // snapshot exists the paged variant takes over and resets Loading itself. Otherwise
            // the form opens in Full mode on the order's sale receipt, which is recorded from the
            // order file when none is found.
            var loc = LocationId;
            if (loc is null || S.Busy || S.Loading) return false;
            S = S with { Loading = true, Error = null, Message = null };
            if (_history is not null)
                return await RefundOnlineOrderPagedAsync(loc, o);
            try
            {
                // In paged mode Receipts is null, so the list is read from the controller instead.
                var receipts = S.Receipts ?? await _session.Controller.LoadReceiptsAsync(loc, _session.Life);
                // Only "sale" receipts count. Order ids are compared ignoring case.
                var sale = receipts.FirstOrDefault(r => r.Type == "sale"
                    && string.Equals(r.OrderId, o.OrderId, StringComparison.OrdinalIgnoreCase));
                if (sale is null)
                {
                    var file = await _session.Orders.FetchOrderDetailsAsync(
                        _session.Monitor.OrderFolder(o.LocationId), o.OrderId, _session.Life);
                    sale = await _session.Controller.RecordBackfillReceiptAsync(
                        BackfillInput(loc, o, file), _session.Life);
                    // The recorded receipt is put first only when its id is not already in the
                    // list, so the list never holds it twice.
                    if (receipts.All(r => r.Id != sale.Id))
                        receipts = new[] { sale }.Concat(receipts).ToArray();
                }
                S = S with { Loading = false, Receipts = receipts,
                    RefundTarget = sale, RefundMode = RefundMode.Full };
                return true;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "подготовка возврата онлайн-заказа", e);
                S = S with { Loading = false, Error = PosAppStrings.PosRefundOrderPrepFailed };
                _session.ShowFlash(PosAppStrings.PosRefundOrderPrepFailed);
                return false;
            }
        }

        private async Task<bool> RefundOnlineOrderPagedAsync(string loc,
            Garvora.Core.Models.OrderSummary o)
        {
            // Looks up the order's sale in the snapshot and builds its refund context under the
            // gate. ctx stays null when there is no sale, no snapshot, or the read failed.
            ReceiptRefundContext? ctx = null;
            await OnHistoryAsync(h =>
            {
                var sale = h.SaleOfOrder(o.OrderId);
                ctx = sale is null ? null : h.RefundContext(sale.Id);
            });
            try
            {
                // сбой чтения истории — не записывать второй чек заказа
                if (P.Error is { } error) throw new InvalidOperationException(error);
                if (ctx is null)
                {
                    var file = await _session.Orders.FetchOrderDetailsAsync(
                        _session.Monitor.OrderFolder(o.LocationId), o.OrderId, _session.Life);
                    var basis = await _session.Controller.RecordBackfillReceiptAsync(
                        BackfillInput(loc, o, file), _session.Life);
                    // Without a sale in the history, the receipt recorded from the order file gets
                    // a context built from it and an empty collection.
                    ctx = new ReceiptRefundContext(basis, []);
                }
                _refundCtx = ctx;
                S = S with { Loading = false, RefundTarget = ctx.Sale,
                    RefundMode = RefundMode.Full };
                return true;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "подготовка возврата онлайн-заказа", e);
                S = S with { Loading = false, Error = PosAppStrings.PosRefundOrderPrepFailed };
                _session.ShowFlash(PosAppStrings.PosRefundOrderPrepFailed);
                return false;
            }
        }

        /// <summary>
        /// Builds the receipt input for an online order from its file. Only items whose status is
        /// not cancelled or rejected are kept, and a missing status counts as "new". The totals
        /// below are rebuilt from the items and the order's fees.
        /// </summary>
        private DravaTra.Money.RecordReceiptInput BackfillInput(
            string loc, Garvora.Core.Models.OrderSummary o,
            Garvora.Core.Models.OrderFile file)
        {
            // Только активные (не отменённые и не отклонённые) позиции заказа.
            var optionNames = _session.Monitor.Orders.MenuNames.Options;
            var active = file.Items
                .Where(i => { var ws = i.WorkflowStatus ?? "new";
                    return ws is not ("cancelled" or "rejected"); })
                .ToList();
            // An order with no active items throws. The caller's catch turns this into the
            // order-preparation error.
            if (active.Count == 0) throw new InvalidOperationException("order has no active items");
            var items = active.Select(item =>
            {
                // A quantity of zero or less counts as 1. The unit price is the rounded line total
                // divided by it: 10.00 for 3 gives 3.33.
                var qty = item.Quantity > 0 ? item.Quantity : 1;
                var lineTotal = CashShiftMath.Round2(item.TotalPrice);
                var sub = new List<string>();
                // Variant names come first, then addon names, each comma-joined and the two groups
                // joined with " · ". An id missing from the menu names is shown as the id itself.
                if (item.Variants is { Count: > 0 } vars)
                    sub.Add(string.Join(", ", vars.Values.Select(
                        id => optionNames.GetValueOrDefault(id) ?? id)));
                if (item.Addons is { Count: > 0 } ads)
                    sub.Add(string.Join(", ", ads.Select(
                        id => optionNames.GetValueOrDefault(id) ?? id)));
                var unit = CashShiftMath.Round2(lineTotal / qty);
                return new Garvora.Orders.Pay.ReceiptItemInput(
                    item.ItemId, item.ItemName ?? item.ItemId,
                    sub.Count > 0 ? string.Join(" · ", sub) : null,
                    qty, unit, lineTotal,
                    null, null,
                    !string.IsNullOrWhiteSpace(item.ParentLineId) && unit > 0 ? unit : null);
            }).ToList();
            // The subtotal is summed before the packaging line is added to items, so packaging
            // enters the total below but not the subtotal.
            var subtotal = CashShiftMath.Round2(items.Sum(i => i.LineTotal));
            // Order discount and coupon discount are added, with a missing value counted as 0.
            var discount = (file.DiscountAmount ?? 0) + (file.CouponDiscount ?? 0);
            // The service charge is computed on the rounded subtotal minus discount.
            var serviceFee = Garvora.Orders.Bill.PayCalc.ServiceCharge(
                CashShiftMath.Round2(subtotal - discount), file.ServiceFee);
            var delivery = file.Delivery?.Fee ?? 0;
            // Tax comes from the order's tax stamp, or 0 when that gives no result.
            var tax = Garvora.Orders.Bill.AddOnTax.OfStamp(file.Tax,
                subtotal, discount, serviceFee,
                file.Currency ?? Currency)?.Amount ?? 0;
            // Упаковка — отдельной строкой чека со своей налоговой группой.
            var currency = file.Currency ?? Currency;
            if (file.PackagingFee?.Line() is { } pkgLine)
            {
                var pkgItem = new Garvora.Orders.Pay.FiscalPackagingLine(
                    Garvora.Core.Models.OrderPackagingFee.NameOf(file.PackagingFee,
                        PosAppStrings.BillPackagingFee),
                    pkgLine.Item1,
                    Garvora.Orders.Bill.BillMoney.FromMinor(pkgLine.Item2,
                        currency)).ReceiptItem();
                if (pkgItem is not null)
                    items.Add(pkgItem);
            }
            var packaging = Garvora.Orders.Bill.BillMoney.FromMinor(
                file.PackagingFee?.AmountMinorOrZero() ?? 0, currency);
            // total = subtotal − discount + service + tax + tip + delivery + packaging, rounded.
            // For example, 20 − 2 + 1.8 + 0 + 1 + 3 + 0.5 = 24.3.
            var total = CashShiftMath.Round2(subtotal - discount + serviceFee + tax
                + file.TipAmount + delivery + packaging);
            return new DravaTra.Money.RecordReceiptInput
            {
                LocationId = loc,
                OrderId = o.OrderId,
                OrderNumber = o.OrderNumber != 0
                    ? o.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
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
                    _ => ReceiptPayMethod.Online,
                },
                Audit = _operator.BuildAudit(null),
                TableLabel = _session.Controller.ReceiptTableLabel(
                    file.QrCodeName ?? o.QrCodeName, file.QrCode ?? o.QrCode),
            };
        }

        /// <summary>
        /// Uses the receipt's own location when it is set; otherwise the current location.
        /// </summary>
        private string? LocOf(Receipt rc) =>
            !string.IsNullOrWhiteSpace(rc.LocationId) ? rc.LocationId : LocationId;

        /// <summary>Можно ли привязать гостя к чеку ради бонусов лояльности.</summary>
        public bool CanClaimLoyalty(Receipt rc)
        {
            // Requires CanAttachGuest to be true; null permissions give false. Claimability then
            // depends on the receipt type, order id, issue time, the location's loyalty settings
            // and the current time in Unix milliseconds.
            if (_session.Operator.Value.Permissions is not { CanAttachGuest: true }) return false;
            var loc = LocOf(rc);
            return LoyaltyClaim.ReceiptClaimable(rc.Type, rc.OrderId, rc.IssuedAt,
                _session.TakingSettings.LoyaltyOf(loc), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>Набранный номер в E.164 по стране текущей точки;
        /// null — номер не распознан.</summary>
        public string? LoyaltyClaimPhone(Receipt rc, string? text) =>
            LoyaltyClaim.PhoneE164(text, _session.CurrentLocation is { } l
                && l.Id == LocOf(rc) ? l.Country : null);

        /// <summary>Заявка на начисление бонусов гостю по чеку.</summary>
        public async Task ClaimLoyaltyAsync(Receipt rc, string? phoneText)
        {
            // Needs a location, an order id and an idle page. The phone is validated before Busy
            // is set, so a bad number only shows an error.
            var loc = LocOf(rc);
            if (loc is null || string.IsNullOrWhiteSpace(rc.OrderId) || S.Busy)
                return;
            var phone = LoyaltyClaimPhone(rc, phoneText);
            if (phone is null)
            {
                S = S with { Error = PosAppStrings.LoyaltyClaimErrPhoneRequired, Message = null };
                return;
            }
            S = S with { Busy = true, Error = null, Message = null, Warning = null };
            try
            {
                var clerkOwnerId = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
                // A blank owner id throws "failed", which LoyaltyClaimRefusal maps to the generic
                // failure text, since that code is not listed there.
                if (string.IsNullOrWhiteSpace(clerkOwnerId))
                    throw new LoyaltyClaimException("failed");
                // The PIN operator's name is used when it is non-empty; otherwise the signed-in
                // user's name.
                var clerkName = _session.Operator.Value.Operator?.Name is { Length: > 0 } op
                    ? op : _session.Me.Value?.Name;
                var result = await new LoyaltyClaimClient(_session.Money).ClaimAsync(
                    clerkOwnerId, loc, _session.Controller.OrderFolderOf(loc), rc.OrderId,
                    phone, clerkName, _session.Life);
                S = S with { Busy = false, Message = PosAppStrings.LoyaltyClaimDoneTitle
                    + " · " + LoyaltyClaimResultText(result) };
            }
            catch (LoyaltyClaimException ex)
            {
                // The too_old refusal includes the location's loyalty day count.
                S = S with { Busy = false, Error = LoyaltyClaimRefusal(ex.Code,
                    _session.TakingSettings.LoyaltyOf(loc).Days) };
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "привязать гостя", e);
                S = S with { Busy = false, Error = PosAppStrings.LoyaltyClaimErrFailed };
            }
        }

        /// <summary>
        /// Points 10, Stamps 0 and Pending false give the earned text with points only. A pending
        /// result, or one with nothing earned, gives the pending text.
        /// </summary>
        public static string LoyaltyClaimResultText(LoyaltyClaimResult r)
        {
            var earned = new List<string>();
            if (r.Points > 0) earned.Add(PosAppStrings.LoyaltyClaimEarnedPoints(r.Points));
            if (r.Stamps > 0) earned.Add(PosAppStrings.LoyaltyClaimEarnedStamps(r.Stamps));
            return !r.Pending && earned.Count > 0
                ? PosAppStrings.LoyaltyClaimEarned(string.Join(", ", earned))
                : PosAppStrings.LoyaltyClaimPending;
        }

        /// <summary>
        /// Any code not listed, including "failed", maps to the generic failure text.
        /// </summary>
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

        /// <summary>
        /// Labels in the current language: 18 positional values plus rounding and donation texts.
        /// The order must match the ReceiptCopyLabels constructor.
        /// </summary>
        private static ReceiptCopyLabels CopyLabels() => new(
            PosAppStrings.ServiceCopyTitle,
            PosAppStrings.PosReceiptNumberLabel,
            PosAppStrings.BillOrderLabel,
            PosAppStrings.BillPaperDate,
            PosAppStrings.BillSubtotal,
            PosAppStrings.BillServiceFee,
            PosAppStrings.BillTip,
            PosAppStrings.BillDiscount,
            PosAppStrings.BillTotal,
            PosAppStrings.PosRefundTotal,
            PosAppStrings.PosRefund,
            PosAppStrings.ServiceCopyReason,
            PosAppStrings.PosPayment,
            PosAppStrings.PosPaymentCash,
            PosAppStrings.PosPaymentCard,
            PosAppStrings.ServiceCopyPayOther,
            PosAppStrings.ServiceCopyChange,
            PosAppStrings.BillPaperNotFiscal)
        {
            Rounding = PayOptionsTexts.ForLocale(GarvoraLanguage.Current).PaperReceiptRounding,
            Donation = PayOptionsTexts.ForLocale(GarvoraLanguage.Current).PaperReceiptDonation,
        };
        /// <summary>
        /// Reads the same 18 keys by name for a given language. Keep this list in the same order as
        /// the overload above, so both build matching labels.
        /// </summary>
        private static ReceiptCopyLabels CopyLabels(string lang)
        {
            string T(string key) => PosAppStrings.Table.Get(key, lang);
            return new(T("ServiceCopyTitle"), T("PosReceiptNumberLabel"),
                T("BillOrderLabel"), T("BillPaperDate"), T("BillSubtotal"),
                T("BillServiceFee"), T("BillTip"), T("BillDiscount"),
                T("BillTotal"), T("PosRefundTotal"), T("PosRefund"),
                T("ServiceCopyReason"), T("PosPayment"), T("PosPaymentCash"),
                T("PosPaymentCard"), T("ServiceCopyPayOther"), T("ServiceCopyChange"),
                T("BillPaperNotFiscal"))
            {
                Rounding = PayOptionsTexts.ForLocale(lang).PaperReceiptRounding,
                Donation = PayOptionsTexts.ForLocale(lang).PaperReceiptDonation,
            };
        }

        /// <summary>Печать копии чека; строка страницы без позиций
        /// дочитывается из снимка истории.</summary>
        public async Task PrintCopyAsync(Receipt rc)
        {
            // Page rows come without items. The full receipt is then read from the snapshot under
            // the gate, keeping the row's paper rounding and donation. If no details are found,
            // the row is printed as it is.
            if (rc.Items.Count == 0 && _history is not null)
            {
                Receipt? full = null;
                await OnHistoryAsync(h => full = h.Details(rc.Id));
                if (full is not null)
                    rc = full with { PaperRounding = rc.PaperRounding, PaperDonation = rc.PaperDonation };
            }
            // Uses the receipt's own location, or the current one when it is blank.
            await ReprintAsync(rc, string.IsNullOrWhiteSpace(rc.LocationId) ? LocationId : rc.LocationId);
        }

        /// <summary>Копия последнего чека текущей смены.</summary>
        public Task PrintLastAsync() => LastCopyAsync(null, false);

        /// <summary>Последний чек открытой смены точки (null — нет или сбой).</summary>
        public async Task<Receipt?> LastOfShiftAsync()
        {
            var loc = LocationId;
            if (loc is null) return null;
            var current = _shift.State.Value.Current;
            // Passes null to LastOfShift when no shift is open.
            var shiftId = current is { IsOpen: true } ? current.Id : null;
            try
            {
                // Opens its own snapshot, disposed by `using`, separate from the page snapshot, so
                // the history gate is not involved.
                using var history = await _session.Controller.OpenReceiptsHistoryAsync(loc, _session.Life);
                var last = history is null ? null
                    : await Task.Run(() => history.LastOfShift(shiftId), _session.Life);
                if (last is null)
                    _session.ShowFlash(PosAppStrings.ServiceLastReceiptNone);
                return last;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "отправить чек: загрузка чеков", e);
                _session.ShowFlash(PosAppStrings.ServiceLastReceiptLoadFailed);
                return null;
            }
        }

        /// <summary>
        /// Same lookup as LastOfShiftAsync, then a reprint. preApproval and approved are passed on,
        /// so an approval already handled by PrintKktCopyAsync is not asked again.
        /// </summary>
        private async Task LastCopyAsync(ReceiptApproval? preApproval, bool approved)
        {
            var loc = LocationId;
            if (loc is null) return;
            var current = _shift.State.Value.Current;
            var shiftId = current is { IsOpen: true } ? current.Id : null;
            Receipt? last;
            try
            {
                using var history = await _session.Controller.OpenReceiptsHistoryAsync(loc, _session.Life);
                last = history is null ? null
                    : await Task.Run(() => history.LastOfShift(shiftId), _session.Life);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Error("receipts", "последний чек: загрузка чеков", e);
                _session.ShowFlash(PosAppStrings.ServiceLastReceiptLoadFailed);
                return;
            }
            if (last is null)
            {
                _session.ShowFlash(PosAppStrings.ServiceLastReceiptNone);
                return;
            }
            await ReprintAsync(last, loc, preApproval, approved);
        }

        /// <summary>Кнопка «Копия чека»: копия последнего чека силами ККТ;
        /// если драйвер копию не умеет — копия последнего чека смены.</summary>
        public async Task PrintKktCopyAsync()
        {
            // Asks for approval first when reprints need it. Printed records the risk with amount
            // 0. Unsupported falls back to a copy of the shift's last receipt with approved =
            // true. Failed shows its reason, with "offline" replaced by the localized offline
            // text.
            var loc = LocationId;
            if (loc is null) return;
            ReceiptApproval? approval = null;
            if (_session.Operator.Value.Permissions is { ReprintNeedsApproval: true })
            {
                approval = await _operator.RequestApprovalAsync(
                    ApprovalKind.ReceiptReprint, PosAppStrings.ServiceKktCopy);
                if (approval is null) return;
            }
            var outcome = await _session.KktCopier.PrintLastAsync(loc, _session.Life);
            switch (outcome)
            {
                case Garvora.Orders.Bill.KktCopyOutcome.Printed:
                    _session.ShowFlash(PosAppStrings.ServiceKktCopyDone);
                    _session.Controller.RecordRisk("receipt_reprint", loc, 0,
                        PosAppStrings.ServiceKktCopy, null, null, null,
                        TakingApprovals.ToTaking(approval));
                    break;
                case Garvora.Orders.Bill.KktCopyOutcome.Unsupported:
                    _session.ShowFlash(PosAppStrings.ServiceKktCopyFallback);
                    await LastCopyAsync(approval, true);
                    break;
                case Garvora.Orders.Bill.KktCopyOutcome.Failed f:
                    _session.ShowFlash(PosAppStrings.ServiceKktCopyFailed(
                        f.Reason == "offline"
                            ? _session.PrecheckText().ReasonOffline : f.Reason));
                    break;
            }
        }

        /// <summary>
        /// Looks for the order in the monitor's list, then in the current taking's target order,
        /// comparing ids ignoring case. A receipt without an order id, or an order found in neither
        /// place, passes null to Channel.
        /// </summary>
        private string? ReceiptChannelOf(Receipt rc)
        {
            if (string.IsNullOrWhiteSpace(rc.OrderId)) return null;
            var order = _session.Monitor.Orders.Orders.FirstOrDefault(x =>
                string.Equals(x.OrderId, rc.OrderId, StringComparison.OrdinalIgnoreCase));
            if (order is null)
            {
                var target = _session.Controller.Taking.Value.TargetOrder;
                order = target is not null
                    && string.Equals(target.OrderId, rc.OrderId, StringComparison.OrdinalIgnoreCase)
                    ? target : null;
            }
            return PosGuestPaper.Channel(order);
        }

        /// <summary>Перепечатка чека: при необходимости — одобрение старшего,
        /// затем печать на листе (если настроен) или на чековом принтере;
        /// успешная печать пишется в журнал рисков.</summary>
        private async Task ReprintAsync(Receipt rc, string? loc, ReceiptApproval? preApproval = null,
            bool approved = false)
        {
            // Asks for approval unless approved is already true. The sheet printer is tried first.
            // A non-null sheet result ends the reprint, and the risk is recorded unless its
            // outcome is "failed". A null result falls through to the receipt printer.
            if (loc is null) return;
            var detail = $"{PosAppStrings.PosReceiptNumberLabel} {rc.Number}".Trim();
            var approval = preApproval;
            if (!approved
                && _session.Operator.Value.Permissions is { ReprintNeedsApproval: true })
            {
                approval = await _operator.RequestApprovalAsync(ApprovalKind.ReceiptReprint, detail);
                if (approval is null) return;
            }

            var sheet = PosSheetPrint.Resolved(_session, ReceiptCopy.KindOf(rc), loc);
            if (sheet is not null)
            {
                var sheetOut = await PosSheetPrint.ReceiptAsync(_session, sheet, rc, loc, Currency,
                    ReceiptChannelOf(rc), PosGuestPaper.Branding(_session, loc).LogoPng, null);
                if (sheetOut is not null)
                {
                    if (sheetOut.Outcome != "failed")
                        _session.Controller.RecordRisk("receipt_reprint", loc, Math.Abs(rc.Total),
                            detail, rc.OrderId, rc.OrderNumber, rc.Id,
                            TakingApprovals.ToTaking(approval));
                    return;
                }
            }

            string? dateText;
            // IssuedAt is parsed with the invariant culture and taken as UTC when it has no
            // offset. An unparsable value prints no date.
            if (DateTimeOffset.TryParse(rc.IssuedAt,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal,
                    out var issued))
                dateText = Garvora.Orders.Bill.BillTime.Paper(issued);
            else
                dateText = null;
            var here = _session.CurrentLocation;
            // The current location's display name is used when it is the print location; otherwise
            // the shift's location name, or an empty string.
            var locName = here is not null && here.Id == loc
                ? here.DisplayName
                : (_shift.State.Value.LocationName ?? "");

            var claimQr = await _session.Controller.LoyaltyClaimQrAsync(rc, loc,
                _session.TakingSettings.LoyaltyOf(loc), _session.Auth.Sessions.Brand.Domain,
                PosAppStrings.LoyaltyClaimQrCaption, _session.Life);
            var second = Garvora.Orders.Bill.ReceiptLang.Defaults(_session.Locale,
                _session.Controller.ViewFor(loc)?.ReceiptSecondLanguage).Second;
            // With no second language the labels are single-language. Otherwise both label sets
            // are combined.
            var labels = second is null ? CopyLabels()
                : ReceiptCopy.DualLabels(CopyLabels(), CopyLabels(second));
            var channel = ReceiptChannelOf(rc);
            var (doc, printer) = await PosGuestPaper.PrepareAsync(_session,
                ReceiptCopy.KindOf(rc), loc, channel, false, null, null, _session.Life);
            var branding = PosGuestPaper.Branding(_session, loc);
            var footer = Garvora.Orders.Bill.ReceiptFooterCodes.Expand(
                doc.FooterCode(branding.FooterCode), "copy",
                new Garvora.Orders.Bill.ReceiptFooterCodeVars(rc.OrderNumber,
                    rc.Number <= 0 ? null : rc.Number.ToString(CultureInfo.InvariantCulture),
                    rc.Total, null, loc, locName, rc.IssuedAt),
                null);
            var paper = ReceiptCopy.Build(
                ReceiptCopy.WithSecondNames(rc, _session.Monitor.Orders.MenuNames, second),
                locName, labels, Currency, dateText, 42,
                claimQr, branding.LinesFor(channel), branding.BigTotal, footer, doc);
            var outcome = await PosGuestPaper.PrintAsync(_session, doc, loc, paper,
                ReceiptCopy.NewOpId(rc.Id, null), _session.PrecheckText(), null, printer, _session.Life);
            _session.ShowFlash(outcome switch
            {
                Garvora.Orders.Bill.PrecheckOutcome.Queued => PosAppStrings.CashShiftPrintQueued,
                Garvora.Orders.Bill.PrecheckOutcome.Failed failed => PosAppStrings.BillPrintFailed(failed.Reason),
                _ => PosAppStrings.CashShiftPrintedOk,
            });
            // A failed print records no risk. A queued or printed one does.
            if (outcome is Garvora.Orders.Bill.PrecheckOutcome.Failed) return;
            _session.Controller.RecordRisk("receipt_reprint", loc, Math.Abs(rc.Total), detail,
                rc.OrderId, rc.OrderNumber, rc.Id, TakingApprovals.ToTaking(approval));
        }

        // --- возврат по сети ---

        public DravaTra.Money.NetworkReturn.PosNetworkReturnTexts NetworkTexts =>
            DravaTra.Money.NetworkReturn.PosNetworkReturnTexts.ForLocale(_session.Locale);

        /// <summary>
        /// Network-return policy of the current location. Its Seller is passed into
        /// NetworkTargetOf.
        /// </summary>
        public DravaTra.Money.NetworkReturn.NetworkReturnPolicy NetworkPolicy =>
            _session.TakingSettings.NetworkReturnsOf(LocationId);

        /// <summary>Точки сети для поиска чека (id, имя).</summary>
        public IReadOnlyList<(string Id, string Name)> NetworkLocations =>
            DravaTra.Money.NetworkReturn.PosNetworkReturn.SearchLocations(
                _session.Monitor.Orders.Locations.Select(l =>
                    (l.Id, string.IsNullOrWhiteSpace(l.DisplayName) ? l.Id : l.DisplayName)),
                LocationId);

        /// <summary>Исходная точка открытого чека соседа (null — свой чек).</summary>
        public DravaTra.Money.NetworkReturn.NetworkRefundOrigin? NetworkOrigin
        {
            // Returns null when no origin is held, its receipt list is empty, or the refund target
            // is no longer its first receipt. An origin left from an earlier form therefore never
            // affects another receipt.
            get
            {
                var origin = _network;
                if (origin is null || origin.Receipts.Count <= 0
                    || S.RefundTarget?.Id != origin.Receipts[0].Id)
                    return null;
                return origin;
            }
        }

        public Task<DravaTra.Money.NetworkReturn.NetworkLookupResult> NetworkLookupAsync(string query, string where)
        {
            var loc = LocationId;
            // The method is not async, so a missing location throws synchronously instead of
            // returning a faulted task.
            if (loc is null) throw new DravaTra.Money.NetworkReturn.NetworkLookupFailure(DravaTra.Money.NetworkReturn.NetworkLookupError.Unreachable);
            // An empty `where` searches every network location; otherwise only the one given.
            IReadOnlyList<string> scope = string.IsNullOrEmpty(where)
                ? [.. NetworkLocations.Select(l => l.Id)]
                : [where];
            return _session.Controller.NetworkLookupAsync(loc, query, scope,
                _session.CloudReachable(), _session.Life);
        }

        /// <summary>Открыть чек соседа в той же форме возврата; исходная
        /// точка остаётся в origin.</summary>
        public void OpenNetworkRefund(DravaTra.Money.NetworkReturn.NetworkMatch m, RefundMode mode, string originName)
        {
            // Clears the paged context, so RefundBasis uses the origin's receipts for this target.
            _refundCtx = null;
            _network = new DravaTra.Money.NetworkReturn.NetworkRefundOrigin(m.LocationId, originName,
                DravaTra.Money.NetworkReturn.PosNetworkReturn.OriginReceipts(m));
            S = S with { RefundTarget = m.Receipt, RefundMode = mode,
                Error = null, Message = null, Warning = null };
        }

        /// <summary>
        /// Built only while the origin is active for this target. It carries the origin location,
        /// the current location's currency and the policy's seller.
        /// </summary>
        private DravaTra.Money.NetworkReturn.NetworkRefundTarget? NetworkTargetOf(Receipt target, string loc)
        {
            var o = NetworkOrigin;
            return o is not null && o.Receipts[0].Id == target.Id
                ? new DravaTra.Money.NetworkReturn.NetworkRefundTarget(o.LocationId, _session.CurrencyOf(loc), NetworkPolicy.Seller)
                : null;
        }

        /// <summary>Причина запрета возврата по сети (null — можно).</summary>
        public string? NetworkBlockText(Receipt target, ReceiptPayMethod method)
        {
            var texts = NetworkTexts;
            // Certificates and memberships are always blocked for network returns. Other receipts
            // are checked for reachability, method and currency.
            if (StoredValueRefund.KindOf(target) is not null) return texts.BlockNetwork;
            return DravaTra.Money.NetworkReturn.PosNetworkReturn.Block(_session.CloudReachable(),
                    target, method, _session.CurrencyOf(LocationId)) is { } block
                ? DravaTra.Money.NetworkReturn.PosNetworkReturn.BlockText(texts, block)
                : null;
        }

        /// <summary>Чек школьной оплаты возвращается только через школу.</summary>
        private bool SchoolRefundBlocked(Receipt sale)
        {
            // Has a side effect: a school receipt sets the refund-via-school error before
            // returning true.
            if (!DravaTra.Service.School.PosSchoolPay.IsSchoolReceipt(sale.OrderId)) return false;
            S = S with { Error = DravaTra.Service.School.PosSchoolPayTexts.ForLocale(
                    _session.Locale).RefundViaSchool, Message = null };
            return true;
        }

        // --- возврат на депозит (store credit) ---

        public DravaTra.Money.StoreCredit.PosStoreCreditTexts CreditTexts =>
            DravaTra.Money.StoreCredit.PosStoreCreditTexts.ForLocale(_session.Locale);

        public bool StoreCreditEnabled => _session.TakingSettings.StoreCreditRefundOf(LocationId);

        public bool CreditIntent { get; set; }

        /// <summary>Показать выданный депозит (код, сумма, отправлен ли e-mail).</summary>
        public Func<string, string, bool, Task>? ShowCreditIssued { get; set; }

        /// <summary>
        /// Exchange mode is passed, so the block can differ between a refund and an exchange.
        /// </summary>
        public DravaTra.Money.StoreCredit.StoreCreditBlock? CreditBlock(Receipt target) =>
            DravaTra.Money.StoreCredit.PosStoreCredit.Block(StoreCreditEnabled,
                _session.CloudReachable(), S.RefundMode == RefundMode.Exchange, target);

        public string CreditHint =>
            DravaTra.Money.StoreCredit.PosStoreCredit.FillWho(CreditTexts.MethodHint, _session.Locale,
                _session.CurrentLocation?.BusinessType, Array.Empty<(string, string)>());

        private async Task<DravaTra.Money.StoreCredit.StoreCreditRequest?> PrepareStoreCreditAsync(
            Receipt target, IReadOnlyDictionary<int, double> qtyByIdx, bool full, string? email)
        {
            var texts = CreditTexts;
            if (CreditBlock(target) is { } block)
            {
                // The Off block gets the command-off text; other blocks get their own text.
                S = S with { Error = block == DravaTra.Money.StoreCredit.StoreCreditBlock.Off
                    ? texts.CommandOff
                    : DravaTra.Money.StoreCredit.PosStoreCredit.BlockText(texts, block) };
                return null;
            }
            if (!DravaTra.Money.StoreCredit.PosStoreCredit.EmailOk(email))
            {
                S = S with { Error = texts.EmailInvalid };
                return null;
            }
            // The amount shown in the confirmation comes from the same RefundTotal calculation and
            // partly-refunded flag used for terminal refunds.
            var refunded = ReceiptsMath.RefundStateOf(target, RefundBasis(target)) != default;
            var amount = OrderDisplay.FormatPrice(
                Math.Abs(ReceiptsMath.RefundTotal(target, qtyByIdx, full, refunded)),
                target.Currency ?? _session.CurrencyOf(LocationId));
            var number = target.Number.ToString(CultureInfo.InvariantCulture);
            var ask = AskConfirm;
            if (ask is null || !await ask(texts.ConfirmTitle,
                    DravaTra.Money.StoreCredit.PosStoreCredit.FillWho(texts.ConfirmMessage, _session.Locale,
                        _session.CurrentLocation?.BusinessType,
                        new[] { ("amount", amount), ("number", number) }),
                    texts.ConfirmOk))
                return null;
            // The e-mail is trimmed, and an empty result is sent as null.
            var trimmed = (email ?? "").Trim();
            return new DravaTra.Money.StoreCredit.StoreCreditRequest(
                DravaTra.Money.StoreCredit.PosStoreCredit.PayMode(target),
                trimmed.Length == 0 ? null : trimmed, number, _session.Locale);
        }

        private void StoreCreditDone(RefundOutcome outcome)
        {
            // Does nothing unless the saga's credit was issued. last4 is the known Last4, else the
            // last four characters of a code at least four long, else an empty string.
            var credit = outcome.Saga?.Credit;
            if (credit is not { Issued: true }) return;
            var texts = CreditTexts;
            var last4 = credit.Last4 is { Length: > 0 } known
                ? known
                : credit.Code is { Length: >= 4 } code ? code[^4..] : "";
            S = S with { Message = DravaTra.Money.StoreCredit.PosStoreCredit.Fill(texts.Done,
                new[] { ("last4", last4) }) };
            // The issued dialog is shown only for a non-empty code, with the absolute refund total
            // and whether the e-mail was sent.
            if (credit.Code is { Length: > 0 } issued)
                ShowCreditIssued?.Invoke(issued,
                    OrderDisplay.FormatPrice(Math.Abs(outcome.Refund.Total), _session.CurrencyOf(LocationId)),
                    credit.Emailed);
        }
    }
}
