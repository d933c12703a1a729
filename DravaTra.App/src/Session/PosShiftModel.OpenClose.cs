using Garvora.Core.Support;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.DaySummary;
using DravaTra.Money;
using Garvora.Sync;
namespace DravaTra.App.Session;
/// <summary>Окно кассы: открытие, чтение сводки X, закрытие с пересчётом, история смен.</summary>
public sealed partial class PosShiftModel{
  /// <summary>Открытие смены: <paramref name="count"/> — пересчёт по номиналам, если профиль точки его включил.</summary>
  public Task OpenAsync(double openingFloat,string note,CashCount? count=null)=>RunAsync(
    "открытие смены",PosAppStrings.PosShiftActionError,async loc=>{
      var done=await Ctl.OpenShiftAsync(loc,openingFloat,note,_session.Life,count);
      return st=>st with{Current=done};});

  /// <summary>
  /// Тихо греем профиль точки и кладём в снимок выбор пересчёта по номиналам, если он изменился.
  /// </summary>
  public async Task WarmCountOptionAsync()
  {
    var loc=LocationId();if(loc==null)return;
    try{await _session.TakingSettings.WarmAsync(loc,_session.Life);}
    catch(OperationCanceledException){throw;}
    catch(Exception ex){_session.Log.Warn("shift","профиль точки для пересчёта по номиналам",ex);}
    var denon=_session.TakingSettings.CashDenominationCountOf(loc);
    if(S.CashDenominationCount!=denon)S=S with{CashDenominationCount=denon};
  }
  /// <summary>Внесение/выплата/инкассация. <paramref name="payout"/> — выплата поставщику; <paramref name="printSlip"/> — напечатать чек движения.</summary>
  public async Task MovementAsync(CashMovementType type,double amount,string reason,SupplierPayout? payout=null,bool printSlip=false)
  {
    // This id is sent with the movement and used to find it again. For example, 1700000000000 ms
    // gives "mv_18bcfe56800" followed by six hex digits from a new Guid.
    var opId="mv_"+DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString("x")+Guid.NewGuid().ToString("N")[..6];
    CashShiftRecord? done=null;string? loc=null;
    // done and loc are set only inside the operation. They stay null when there is no location, no
    // open shift, Busy is set, or the call fails.
    await RunAsync("движение наличных",PosAppStrings.PosShiftActionError,async l=>{var shift=await Ctl.AddShiftMovementAsync(l,S.Current!.Id,type,amount,reason,opId,_session.Life,payout);done=shift;loc=l;return st=>st with{Current=shift};},needsShift:true);
    if(done==null||loc==null)return;
    // Выплата поставщику — отдельное проведение платежа рядом с движением смены; смена ещё не отправлена — только сообщение.
    var payoutPayment=payout?.ForType(type);
    // When the returned shift does not list the movement under opId, a local copy is built, with
    // the supplier payout applied when there is one.
    var mv=done.Movements.LastOrDefault(m=>m.Id==opId)??payoutPayment?.ApplyTo(new CashMovement{Id=opId,Type=CashMovementTypes.Wire(type),Amount=amount,Reason=reason,At=DateTimeOffset.UtcNow.ToString("o")})??new CashMovement{Id=opId,Type=CashMovementTypes.Wire(type),Amount=amount,Reason=reason,At=DateTimeOffset.UtcNow.ToString("o")};
    var locName=S.LocationName??"";var cashier=done.Cashier.Name??"";
    var payment=SupplierPayables.PaymentFor(mv,PosAppStrings.CashShiftPayableNote(locName,cashier));
    // A shift still pending sync is never posted to the supplier. It reports Offline instead.
    if(payment!=null){var pending=done.Pending;var r=pending?PayableOutcome.Offline:await _session.SupplierPayables.PostPaymentAsync(loc,payment,_session.Life);
      if(PayableToast(r) is{}msg)_session.ShowFlash(msg);}
    // The slip prints after any supplier posting, and its document kind follows the movement type.
    if(printSlip){var (prepared,target)=await PosGuestPaper.PrepareAsync(_session,CashSlips.MovementPrintDoc(mv.Type),loc,null,false,null,null,_session.Life);
      var doc=CashSlips.Movement(locName,mv,MovementLabels(),Currency(),cashier,BillTime.Paper(DateTimeOffset.UtcNow),printer:prepared);
      var r=await PosGuestPaper.PrintAsync(_session,prepared,loc,doc,CashSlips.NewOpId(),_session.PrecheckText(),null,target,_session.Life);NoteSlip(r);}
  }
  /// <summary>Поиск поставщика по запросу — кассир выбирает, кому выносит; без точки — пусто.</summary>
  public Task<IReadOnlyList<SupplierCard>> SearchSuppliersAsync(string query)
  {
    var loc=S.LocationId;
    // This reads the stored location instead of resolving it, so a search never changes the
    // snapshot.
    return loc==null?Task.FromResult<IReadOnlyList<SupplierCard>>([]):_session.SupplierPayables.SearchAsync(loc,query,_session.Life);
  }

  /// <summary>Контроллер смен.</summary>
  private PosOrderController Ctl=>_session.Controller;

  /// <summary>Чтение текущей смены точки: копия — с её временем, провал — текст ошибки.</summary>
  public async Task RefreshAsync()
  {
    var loc=LocationId();if(loc==null)return;
    S=S with{Loading=true,Error=null};
    CopyRead<CashShiftRecord> read;
    try{read=await Ctl.CurrentShiftReadAsync(loc,_session.Life);}
    catch(OperationCanceledException){throw;}
    catch(Exception ex){read=new CopyRead<CashShiftRecord>(CopyState.Failed,null,null,ex);}
    if(read.State==CopyState.Failed)_session.Log.Warn("shift","смена не прочиталась",read.Error);
    // A cached copy keeps its fetch time and a live read clears it. A failed read also drops the
    // current shift.
    S=read.State switch{
      CopyState.Cached=>S with{Loading=false,Current=read.Value,CopyAtMs=read.FetchedAtMs},
      CopyState.Failed=>S with{Loading=false,Current=null,Error=PosAppStrings.PosShiftLoadError,CopyAtMs=null},
      _=>S with{Loading=false,Current=read.Value,CopyAtMs=null}};
  }

  /// <summary>X-отчёт (без закрытия).</summary>
  public Task XReportAsync()=>RunAsync("X-отчёт",PosAppStrings.PosShiftLoadError,async loc=>{
    var r=await Ctl.XReportAsync(loc,_session.Life);
    var seen=await SeenAsync(loc,r.Report,r.Provisional);
    return st=>st with{Current=r.Shift,Report=new ReportView(seen,ReportKind.X,r.Provisional)};});

  /// <summary>
  /// Готовит закрытие смены: греет выбор пересчёта, грузит X-сводку. Сводки нет, а смену можно закрыть без сети —
  /// закрытие без сводки; иначе — текст ошибки.
  /// </summary>
  public async Task PrepareCloseAsync(){var loc=LocationId();if(loc==null||Busy())return;
    // All close-screen state is reset so that recount or reason demands from an earlier attempt do
    // not carry over.
    S=S with{Busy=true,Error=null,CloseXReport=null,CloseOffline=false,CloseXProvisional=false,CloseRecount=null,CloseReasons=null};
    // Not awaited: the count option warms alongside the X summary load.
    WarmCountOptionAsync();
    try{var r=await Ctl.XReportAsync(loc,_session.Life);
      var seen=await SeenAsync(loc,r.Report,r.Provisional);
      S=S with{Busy=false,Current=r.Shift,CloseXReport=seen,CloseXProvisional=r.Provisional};}
    catch(OperationCanceledException){S=S with{Busy=false};throw;}
    catch(Exception ex){
      // An offline close proceeds with no summary and no error text. CloseOffline tells the close
      // screen to go without one.
      if(Ctl.ShiftCanCloseOffline(S.Current,_session.CloudReachable())){_session.Log.Warn("shift","X-сводки нет без сети — закрытие без неё",ex);S=S with{Busy=false,CloseOffline=true};return;}
      _session.Log.Error("shift","X-сводка перед закрытием",ex);S=S with{Busy=false,Error=PosAppStrings.PosShiftLoadError};}
  }
  /// <summary>Предварительная сводка с учётом слепого закрытия точки и роли кассира; профиль точки сначала греется.</summary>
  async Task<CashReport> SeenAsync(string loc,CashReport report,bool provisional)
  {
    // Final reports and reports already blind are returned as they are, without warming the
    // profile.
    if(!provisional||report.Blind)return report;
    // A warm failure is only logged. The blind setting is then read from whatever profile is
    // already held.
    try{await _session.TakingSettings.WarmAsync(loc,_session.Life);}
    catch(OperationCanceledException){throw;}
    catch(Exception ex){_session.Log.Warn("shift","профиль точки для слепого закрытия",ex);}
    var role=_session.Operator.Value.Operator?.Role is{Length:>0}r?r:_session.Me.Value?.Role;
    return CashShiftMath.SeenBy(report,provisional,_session.TakingSettings.BlindShiftCloseOf(loc),DaySummaryCalc.IsManagerRole(role));
  }

  /// <summary>
  /// Закрытие смены с отчётом Z. Отказ по политике пересчёта оставляет окно закрытия открытым: нужен пересчёт или причина.
  /// </summary>
  public Task CloseAsync(double countedCash,string note,CashCount? count=null,string? reason=null)=>RunAsync(
    "закрытие смены",PosAppStrings.PosShiftActionError,async loc=>{
      try{
        var closed=await Ctl.CloseShiftAsync(loc,S.Current!.Id,countedCash,note,_session.Life,new CloseExtras(count,_session.CloudReachable(),reason));
        if(closed.Pending)_session.ShowFlash(PosAppStrings.SyncShiftClosedPendingZ);
        // A successful close clears the shift and every close-screen field. A Z report is shown,
        // marked provisional while still pending.
        return st=>st with{Current=null,CloseXReport=null,CloseOffline=false,CloseXProvisional=false,CloseRecount=null,CloseReasons=null,
          Report=closed.Report is{}cr?new ReportView(cr,ReportKind.Z,closed.Pending):null};
      }catch(CloseCountRefusedException ref_)
      {
        _session.Log.Info("shift","закрытие смены: политика пересчёта точки — "+ref_.Refusal.GetType().Name);
        // Экран закрытия остаётся открытым: кассир пересчитывает или указывает причину.
        return st=>ref_.Refusal switch{
          CloseCountRefusal.RecountRequired need=>st with{CloseRecount=new CloseRecount(need.Tolerance,need.Discrepancy,countedCash)},
          CloseCountRefusal.ReasonRequired need=>st with{CloseReasons=need.Reasons},
          _=>st};
      }},needsShift:true);

  /// <summary>История смен точки с фильтром (диапазон дат, кассир); перезагрузка того же фильтра — кнопкой «Обновить».</summary>
  public Task LoadHistoryAsync()=>LoadHistoryAsync(S.HistoryFilter);
  public async Task LoadHistoryAsync(ShiftHistoryFilter filter)
  {
    var loc=LocationId();if(loc==null)return;
    // History is null while loading, and a failure sets an empty list, so loading and failed
    // states differ.
    S=S with{History=null,Error=null,HistoryFilter=filter};
    try
    {
      var rows=await Ctl.ListShiftHistoryAsync(loc,ShiftHistoryFilters.Query(filter),_session.Life);
      // The chosen cashier is looked up in the previous list before that list is rebuilt from the
      // new rows.
      var current=S.HistoryCashiers.FirstOrDefault(c=>c.Sub==filter.CashierSub);
      S=S with{History=rows,HistoryCashiers=ShiftHistoryFilters.Cashiers(S.HistoryCashiers,rows,current)};
    }
    catch(OperationCanceledException){throw;}
    catch(Exception ex){_session.Log.Warn("shift","история смен",ex);S=S with{History=[],Error=PosAppStrings.PosShiftLoadError};}
  }

  /// <summary>Смена пришла извне: открытая становится текущей, закрытая снимается.</summary>
  public void Apply(CashShiftRecord? shift){if(shift!=null)S=S with{Current=shift.IsOpen?shift:null};}

  /// <summary>Показать отчёт смены.</summary>
  public void ShowReport(CashReport report,ReportKind kind)=>S=S with{Report=new ReportView(report,kind,false)};

  /// <summary>Убрать картинку отчёта.</summary>
  public void DismissReport()=>S=S with{Report=null};

  /// <summary>Ответ принят — снять текст ошибки.</summary>
  public void ClearError()=>S=S with{Error=null};
  /// <summary>Время для чека отчёта из ISO-строки; не разобралось — пусто.</summary>
  internal static string ShiftSlipTime(string iso)=>DateTimeOffset.TryParse(iso,System.Globalization.CultureInfo.InvariantCulture,
  System.Globalization.DateTimeStyles.RoundtripKind,out var at)?Garvora.Orders.Bill.BillTime.Paper(at):"";
}
