/*
 * Keeps the cash-shift screens' state in one observable record and drives shift operations through
 * the session's order controller. Every public action first resolves the till location through
 * LocationId(), which also writes the location fields or the pick-list into state. Most mutating
 * actions go through RunAsync, which sets a Busy guard, awaits the controller, and applies the
 * returned state transformer. MovementAsync adds supplier payment posting and slip printing after
 * a successful movement. Report and slip printing builds label sets and sends documents to the
 * session's slip printer.
 */
using Garvora.Core.Support;
using Garvora.Device;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using Garvora.Sync;

namespace DravaTra.App.Session;

/// <summary>
/// Модель экранов кассовой смены: открыта ли смена, X-отчёт, внесение/выплата,
/// закрытие Z-отчётом, история и печать (бумага).
/// </summary>
public sealed class PosShiftModel(PosSession session)
{
    /// <summary>
    /// The session supplies the controller, preferences, logging, flash toasts, the slip printer,
    /// supplier payables and the lifetime token used by every call here.
    /// </summary>
    private PosSession vd = session;

    /// <summary>Состояние экранов смены.</summary>
    public StateCell<CashShiftUiState> State { get; } = new(new CashShiftUiState());

    /// <summary>
    /// Each assignment replaces the whole record in State, so every update below is a `with` copy
    /// that publishes a new value.
    /// </summary>
    private CashShiftUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>
    /// Касса смены по разрешению сессии. Несколько касс без выбора — pick-экран;
    /// ни одной — сообщение об отсутствии кассы.
    /// </summary>
    private string? LocationId()
    {
        // Only a Resolved result yields an id; any other result clears the id and name and sets an
        // error, so callers that get null just stop.
        var resolution = vd.ResolveLocation();
        if (resolution is ShiftLocationResolution.Resolved r)
        {
            S = S with
            {
                LocationId = r.Location.Id,
                LocationName = r.Location.DisplayName,
                LocationCurrency = r.Location.Currency,
                LocationChoices = [],
            };
            return r.Location.Id;
        }

        S = S with
        {
            LocationId = null,
            LocationName = null,
            // Несколько касс без выбора — pick-экран; ни одной — без кассы.
            LocationChoices = resolution is ShiftLocationResolution.Choose c
                ? c.Candidates : [],
            Error = resolution is ShiftLocationResolution.Choose
                ? PosAppStrings.PosShiftChooseLocation
                : vd.NoLocationText(PosAppStrings.PosShiftNoLocation),
        };
        return null;
    }

    /// <summary>Выбор кассы смены из pick-экрана → перечитать смену.</summary>
    public Task SelectLocationAsync(string id)
    {
        // The choice is saved to preferences first; RefreshAsync then runs the resolution again
        // through LocationId().
        vd.Prefs.ShiftLocationId = id;
        S = S with { LocationChoices = [], Error = null };
        return RefreshAsync();
    }

    /// <summary>Операция уже идёт — тост и отказ.</summary>
    private bool Busy()
    {
        // Busy is raised by RunAsync and PrepareCloseAsync, so a second action started during an
        // await is refused with a toast instead of running in parallel.
        if (!S.Busy) return false;
        vd.ShowFlash(PosAppStrings.PosShiftBusyToast);
        return true;
    }

    /// <summary>Прочитать текущую смену кассы; провал чтения → баннер.</summary>
    public async Task RefreshAsync()
    {
        // Without a resolved location, LocationId() has already put the pick-list or the error
        // into state, so nothing is loaded.
        if (LocationId() is not { } loc) return;
        S = S with { Loading = true, Error = null };
        CopyRead<CashShiftRecord> read;
        try
        {
            // Non-cancellation exceptions are folded into an Error copy so the switch below
            // handles them; cancellation still propagates to the caller.
            read = await Ctl.CurrentShiftReadAsync(loc, vd.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            read = new CopyRead<CashShiftRecord>(CopyState.Error, null, null, e);
        }
        switch (read.State)
        {
            case CopyState.Actual:
                // Only an Actual copy keeps its fetch time, which the screen can show as the
                // freshness of the data.
                S = S with { Loading = false, Current = read.Value, CopyAtMs = read.FetchedAtMs };
                break;
            case CopyState.Error:
                vd.Log.Warn("shift", "смена не прочиталась", read.Error);
                S = S with
                {
                    Loading = false,
                    Current = null,
                    Error = PosAppStrings.PosShiftLoadError,
                    CopyAtMs = null,
                };
                break;
            default:
                // Прочие состояния — показываем значение без времени копии.
                S = S with { Loading = false, Current = read.Value, CopyAtMs = null };
                break;
        }
    }

    private PosOrderController Ctl => vd.Controller;

    /// <summary>
    /// Runs the shared sequence: resolve the location, optionally require an open shift, refuse if
    /// busy, set Busy, await the operation, then apply its result. The operation returns a
    /// transformer rather than a state so that it is applied to S as it is after the await, not to
    /// a copy taken before it.
    /// </summary>
    private async Task RunAsync(string what, string errorText,
        Func<string, Task<Func<CashShiftUiState, CashShiftUiState>>> op,
        bool needsShift = false)
    {
        if (LocationId() is not { } loc) return;
        // With needsShift set, a missing shift id only sets the action error, with no toast and no
        // Busy change.
        if (needsShift && S.Current?.Id is null)
        {
            S = S with { Error = PosAppStrings.PosShiftActionError };
            return;
        }
        if (Busy()) return;
        S = S with { Busy = true, Error = null };
        try
        {
            var apply = await op(loc);
            // Busy is cleared in the same copy the transformer receives, so one assignment
            // publishes both.
            S = apply(S with { Busy = false });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            vd.Log.Error("shift", what, e);
            // Each caller chooses the error text; for example XReportAsync passes the load error
            // instead of the action error.
            S = S with { Busy = false, Error = errorText };
        }
    }

    /// <summary>
    /// Opening does not pass needsShift, so it runs even when no current shift is loaded.
    /// </summary>
    public Task OpenAsync(double openingFloat, string note) =>
        RunAsync("открытие смены", PosAppStrings.PosShiftActionError, async loc =>
        {
            var shift = await Ctl.OpenShiftAsync(
                loc, openingFloat, note, vd.Life);
            return (Func<CashShiftUiState, CashShiftUiState>)(st => st with { Current = shift });
        });

    /// <summary>
    /// Внесение/выплата/инкассация; <paramref name="payout"/> — получатель выплаты
    /// поставщику, по нему ставится платёж. При <paramref name="printSlip"/> —
    /// печать слипа движения.
    /// </summary>
    public async Task MovementAsync(CashMovementType type, double amount, string? reason,
        SupplierPayout? payout = null, bool printSlip = false)
    {
        // The id is "mv_", the current Unix milliseconds in lowercase hex (255 ms would give
        // "ff"), and six hex characters of a new GUID; the same id is sent to the controller and
        // later used to find the movement in the returned shift.
        var opId = $"mv_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds():x}"
                   + Guid.NewGuid().ToString("N")[..6];
        // These stay null if RunAsync stopped early or the call failed, and the check after
        // RunAsync then skips payment and printing.
        CashShiftRecord? done = null;
        string? loc = null;
        await RunAsync("движение наличных", PosAppStrings.PosShiftActionError, async l =>
        {
            var shift = await Ctl.AddShiftMovementAsync(
                l, S.Current!.Id!, type, amount, reason, opId, vd.Life, payout);
            done = shift;
            loc = l;
            return (Func<CashShiftUiState, CashShiftUiState>)(st => st with { Current = shift });
        }, needsShift: true);
        if (done is null || loc is null) return;
        // Движение берётся из вернувшейся смены; иначе строится локально
        // (с карточкой поставщика, если она есть).
        var card = payout?.ForType(type);
        CashMovement NewMovement() => new CashMovement
        {
            Id = opId,
            Type = CashMovementTypes.Wire(type),
            Amount = amount,
            Reason = reason,
            At = DateTimeOffset.UtcNow.ToString("o"),
        };
        // Fallback order: the movement echoed by the server with the same id, else a local
        // movement with the supplier card applied, else a plain local movement.
        var mv = done.Movements.LastOrDefault(m => m.Id == opId)
                 ?? card?.ApplyTo(NewMovement())
                 ?? NewMovement();
        var locName = S.LocationName ?? "";
        var cashier = done.Cashier.Name ?? "";
        // A null payment means this movement needs no supplier payment, so nothing is posted or
        // toasted.
        var payment = SupplierPayables.PaymentFor(
            mv, PosAppStrings.CashShiftPayableNote(locName, cashier));
        if (payment is not null)
        {
            // Смена ещё не отправлена — платёж считается офлайн.
            var outcome = done.Pending
                ? PayableOutcome.Offline
                : await vd.SupplierPayables.PostPaymentAsync(loc, payment, vd.Life);
            // An outcome with no mapped text stays silent.
            if (PayableToast(outcome) is { } toast) vd.ShowFlash(toast);
        }
        // Printing is independent of the payment step and uses the same movement that was chosen
        // above.
        if (printSlip)
        {
            var doc = CashSlips.Movement(
                locName, mv, MovementLabels(), Currency(), cashier,
                Garvora.Orders.Bill.BillTime.Paper(DateTimeOffset.UtcNow));
            NoteSlip(await vd.SlipPrinter.PrintAsync(loc, doc, CashSlips.NewOpId(), vd.PrecheckText(), vd.Life));
        }
    }

    /// <summary>
    /// Поиск поставщика-получателя выплаты по текущей кассе.
    /// Без кассы — пустой результат.
    /// </summary>
    public Task<IReadOnlyList<SupplierCard>> SearchSuppliersAsync(string query) =>
        S.LocationId is { } loc
            ? vd.SupplierPayables.SearchAsync(loc, query, vd.Life)
            : Task.FromResult<IReadOnlyList<SupplierCard>>([]);

    /// <summary>Печать отчёта, открытого в модели (бумага).</summary>
    public async Task PrintReportAsync()
    {
        if (S.Report is not { } view) return;
        // When no location is resolved, the report's own location id is used; an empty id counts
        // as missing and stops printing.
        var loc = S.LocationId ?? (view.Report.LocationId is { Length: > 0 } l ? l : null);
        if (loc is null) return;
        // Labels are positional, so their order must match the CashReportPrintLabels constructor;
        // the final "***" is passed as the last label.
        var labels = new CashReportPrintLabels(
            PosAppStrings.PosXReport, PosAppStrings.PosZReport,
            PosAppStrings.PosShiftCashierLabel, PosAppStrings.PosShiftOpenedAt,
            PosAppStrings.PosShiftClosedAt, PosAppStrings.PosOpeningFloat,
            PosAppStrings.PosSalesCash, PosAppStrings.PosSalesCard,
            PosAppStrings.PosSalesOther, PosAppStrings.PosGrossSales,
            PosAppStrings.CashShiftTips, PosAppStrings.CashShiftAddOnTax,
            PosAppStrings.CashShiftNetSales, PosAppStrings.CashShiftServiceCharge,
            PosAppStrings.CashShiftCompanionFees,
            PosAppStrings.PosPayInTotal, PosAppStrings.PosPayOutTotal,
            PosAppStrings.PosDropsTotal, PosAppStrings.PosExpectedCash,
            PosAppStrings.PosCountedCash, PosAppStrings.PosExactMatch,
            PosAppStrings.PosShortage, PosAppStrings.PosOverage, "***");
        // Report timestamps are parsed as round-trip ISO strings in the invariant culture; a value
        // that does not parse prints as an empty string rather than failing the slip.
        var doc = CashSlips.CashReport(
            S.LocationName ?? "", view.Kind == ReportKind.Z, view.Report, labels, Currency(),
            static iso => DateTimeOffset.TryParse(iso,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out var dt)
                ? Garvora.Orders.Bill.BillTime.Paper(dt)
                : "");
        NoteSlip(await vd.SlipPrinter.PrintAsync(loc, doc, CashSlips.NewOpId(), vd.PrecheckText(), vd.Life));
    }

    /// <summary>
    /// Имена категорий внесений/выплат для страницы, слипа и отчёта по ключу
    /// категории.
    /// </summary>
    public static IReadOnlyDictionary<string, string> CategoryNames() =>
        new Dictionary<string, string>
        {
            ["supplier_payment"] = PosAppStrings.CashShiftSupplierPayout,
            ["bank_deposit"] = PosAppStrings.CashShiftCatBankDeposit,
            ["owner_draw"] = PosAppStrings.CashShiftCatOwnerDraw,
            ["owner_contribution"] = PosAppStrings.CashShiftCatOwnerContribution,
            ["change"] = PosAppStrings.CashShiftCatChange,
            ["guest_refund"] = PosAppStrings.CashShiftCatGuestRefund,
            ["receipt_refund"] = PosAppStrings.CashShiftCatReceiptRefund,
            ["other"] = PosAppStrings.CashShiftCatOther,
        };

    /// <summary>
    /// Only PayIn, PayOut and Drop have type names here; the category names come from
    /// CategoryNames().
    /// </summary>
    private static MovementSlipLabels MovementLabels() => new(
        PosAppStrings.CashShiftSlipTitle, PosAppStrings.CashShiftSlipType,
        PosAppStrings.CashShiftCategory, PosAppStrings.CashShiftSlipCounterparty,
        PosAppStrings.CashShiftSlipDocNumber, PosAppStrings.CashShiftDepositDoc,
        PosAppStrings.PosAmount, PosAppStrings.CashShiftSlipComment,
        PosAppStrings.PosShiftCashierLabel, PosAppStrings.BillPaperDate,
        PosAppStrings.CashShiftSlipSignGave, PosAppStrings.CashShiftSlipSignGot,
        new Dictionary<CashMovementType, string>
        {
            [CashMovementType.PayIn] = PosAppStrings.PosMovementPayIn,
            [CashMovementType.PayOut] = PosAppStrings.PosMovementPayOut,
            [CashMovementType.Drop] = PosAppStrings.PosMovementDrop,
        },
        CategoryNames());

    /// <summary>
    /// With no resolved currency the slips get an empty currency string.
    /// </summary>
    private string Currency() => S.LocationCurrency ?? "";

    /// <summary>Тост по исходу постановки (null — промолчать).</summary>
    private static string? PayableToast(PayableOutcome o) => o switch
    {
        PayableOutcome.Posted => PosAppStrings.CashShiftPayablePosted,
        PayableOutcome.NoRights => PosAppStrings.CashShiftPayableNoRights,
        PayableOutcome.NotSupplier => PosAppStrings.CashShiftPayableNotSupplier,
        PayableOutcome.Offline => PosAppStrings.CashShiftPayableOffline,
        PayableOutcome.Failed => PosAppStrings.CashShiftPayableFailed,
        _ => null,
    };

    /// <summary>
    /// Every outcome other than Queued or Failed is reported as a successful print.
    /// </summary>
    private void NoteSlip(Garvora.Orders.Bill.PrecheckOutcome o) => vd.ShowFlash(o switch
    {
        Garvora.Orders.Bill.PrecheckOutcome.Queued => PosAppStrings.CashShiftPrintQueued,
        Garvora.Orders.Bill.PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
        _ => PosAppStrings.CashShiftPrintedOk,
    });

    /// <summary>
    /// Does not require an open shift; the result both refreshes the current shift and opens the
    /// report view, marked provisional when the controller says so.
    /// </summary>
    public Task XReportAsync() => RunAsync("X-отчёт",
        PosAppStrings.PosShiftLoadError, async loc =>
        {
            var rw = await Ctl.XReportAsync(loc, vd.Life);
            return (Func<CashShiftUiState, CashShiftUiState>)(st =>
                st with
                {
                    Current = rw.Shift,
                    Report = new ReportView(rw.Report, ReportKind.X, rw.Provisional),
                });
        });

    /// <summary>
    /// Подготовка к экрану закрытия: свежий X-отчёт; без него, если смену можно
    /// закрыть без сети, — режим закрытия без сводки, иначе ошибка.
    /// </summary>
    public async Task PrepareCloseAsync()
    {
        // The || short-circuits, so Busy() and its toast only run once a location is resolved;
        // this method manages Busy itself because its failure path has an offline branch RunAsync
        // lacks.
        if (LocationId() is not { } loc || Busy()) return;
        // Clears the previous close summary and offline flags so a stale X-report never appears on
        // the new close screen.
        S = S with
        {
            Busy = true, Error = null,
            CloseXReport = null, CloseOffline = false, CloseXProvisional = false,
        };
        try
        {
            var rw = await Ctl.XReportAsync(loc, vd.Life);
            S = S with
            {
                Busy = false, Current = rw.Shift,
                CloseXReport = rw.Report, CloseXProvisional = rw.Provisional,
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The controller decides from the last known shift and current cloud reachability
            // whether closing may proceed without a summary.
            if (Ctl.ShiftCanCloseOffline(S.Current, vd.CloudReachable()))
            {
                vd.Log.Warn("shift", "X-сводки нет без сети — закрытие без неё", e);
                S = S with { Busy = false, CloseOffline = true };
            }
            else
            {
                vd.Log.Error("shift", "X-сводка перед закрытием", e);
                S = S with { Busy = false, Error = PosAppStrings.PosShiftLoadError };
            }
        }
    }

    /// <summary>
    /// Requires an open shift; the id is read after RunAsync's check has passed.
    /// </summary>
    public Task CloseAsync(double countedCash, string note) =>
        RunAsync("закрытие смены", PosAppStrings.PosShiftActionError, async loc =>
        {
            var closed = await Ctl.CloseShiftAsync(
                loc, S.Current!.Id!, countedCash, note, vd.Life);
            // A pending close means the Z-report is not final yet, so the cashier is told before
            // the state changes.
            if (closed.Pending) vd.ShowFlash(PosAppStrings.SyncShiftClosedPendingZ);
            return (Func<CashShiftUiState, CashShiftUiState>)(st =>
            {
                var next = st with
                {
                    Current = null,
                    CloseXReport = null,
                    CloseOffline = false,
                    CloseXProvisional = false,
                };
                // The Z-report view carries Pending as its provisional flag; with no report from
                // the controller the report window is cleared.
                next.Report = closed.Report is { } r
                    ? new ReportView(r, ReportKind.Z, closed.Pending)
                    : null;
                return next;
            });
        }, needsShift: true);

    /// <summary>
    /// Reloads with the filter last stored in state.
    /// </summary>
    public Task LoadHistoryAsync() => LoadHistoryAsync(S.HistoryFilter);

    /// <summary>
    /// История смен с фильтром: список — по запросу фильтра, кассиры фильтра
    /// пополняются из вернувшихся смен; провал — пустой список и ошибка.
    /// </summary>
    public async Task LoadHistoryAsync(ShiftHistoryFilter filter)
    {
        if (LocationId() is not { } loc) return;
        // History is null while loading and becomes an empty list on failure, so the screen can
        // tell loading from an empty or failed result.
        S = S with { History = null, Error = null, HistoryFilter = filter };
        try
        {
            var list = await Ctl.ListShiftHistoryAsync(
                loc, ShiftHistoryFilters.Query(filter), vd.Life);
            // The selected cashier is looked up in the list from before this load and passed to
            // Cashiers together with the old list and the new shifts.
            var sel = S.HistoryCashiers.FirstOrDefault(c => c.Sub == filter.CashierSub);
            S = S with
            {
                History = list,
                HistoryCashiers = ShiftHistoryFilters.Cashiers(S.HistoryCashiers, list, sel),
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            vd.Log.Warn("shift", "история смен", e);
            S = S with { History = [], Error = PosAppStrings.PosShiftLoadError };
        }
    }

    /// <summary>Применить снимок смены: открытая — текущая, закрытая — смены нет.</summary>
    public void Apply(CashShiftRecord? shift)
    {
        // A null snapshot changes nothing; a closed snapshot clears the current shift.
        if (shift is not null) S = S with { Current = shift.IsOpen ? shift : null };
    }

    /// <summary>Показать отчёт в окне.</summary>
    public void ShowReport(CashReport report, ReportKind kind) =>
        S = S with { Report = new ReportView(report, kind, false) };

    public void DismissReport() => S = S with { Report = null };

    public void ClearError() => S = S with { Error = null };
}
