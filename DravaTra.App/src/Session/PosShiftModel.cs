using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.DaySummary;
using DravaTra.Money;
using Garvora.UI.Localization;
namespace DravaTra.App.Session;

/// <summary>
/// Модель кассы: снимок смены у контроллера, действия по чтению/записи смены и
/// показ результата. Без окон — чистая проекция состояния и операций.
/// </summary>
public sealed partial class PosShiftModel
{
  private PosSession _session;
  public PosShiftModel(PosSession session){_session=session;State=new StateCell<CashShiftUiState>(new CashShiftUiState());Drawer=new ShiftDrawerChip();}

  public StateCell<CashShiftUiState> State{get;}
  public ShiftDrawerChip Drawer{get;}

  /// <summary>Сумма в фишке ящика: база — показанный X-отчёт или X-сводка перед закрытием; слепое закрытие учитывается по роли.</summary>
  public string DrawerChipAmount(CashShiftUiState st,Func<double,string> price)
  {
    var shift=st.Current;if(shift==null)return "";
    // A shown X report and the X summary loaded before close can both serve as the base. A shown Z
    // report never does.
    Drawer.RememberBase(shift,st.Report is{Kind:ReportKind.X}shown?shown.Report:null);
    // This runs after the shown-report call, so when both exist, the pre-close summary is offered
    // last.
    Drawer.RememberBase(shift,st.CloseXReport);
    // The signed-in operator's role wins when it is non-empty. Otherwise the account's own role
    // decides blind close.
    var role=_session.Operator.Value.Operator?.Role is{Length:>0}op?op:_session.Me.Value?.Role;
    var blind=CashShiftMath.ProvisionalBlind(_session.TakingSettings.BlindShiftCloseOf(shift.LocationId),DaySummaryCalc.IsManagerRole(role));
    return ShiftDrawerChip.AmountText(shift,Drawer.BaseFor(shift),blind,price);
  }

  private CashShiftUiState S{get=>State.Value;set=>State.Value=value;}

  /// <summary>Открытая точка: одна — берём её; несколько — выбор; нет — текст ошибки.</summary>
  private string? LocationId()
  {
    switch(_session.ResolveLocation())
    {
      // Resolving a location clears any pending choice list but keeps the existing error text.
      case ShiftLocationResolution.Resolved r: S=S with{LocationId=r.Location.Id,LocationName=r.Location.DisplayName,LocationCurrency=r.Location.Currency,LocationChoices=[]}; return r.Location.Id;
      // The id is cleared so that no shift action runs until the cashier picks a point.
      case ShiftLocationResolution.Choose c: S=S with{LocationId=null,LocationName=null,LocationChoices=c.Candidates,Error=PosAppStrings.PosShiftChooseLocation}; return null;
      // With no location, both the id and the choice list are emptied, and the error text names
      // the cause.
      default: S=S with{LocationId=null,LocationName=null,LocationChoices=[],Error=_session.NoLocationText(PosAppStrings.PosShiftNoLocation)}; return null;
    }
  }

  /// <summary>Кассир выбрал точку из списка — запомнить, взять её смену.</summary>
  public Task SelectLocationAsync(string id){_session.Prefs.ShiftLocationId=id;S=S with{LocationChoices=[],Error=null};return RefreshAsync();}

  /// <summary>Идёт другая операция — сказать кассиру и не начинать.</summary>
  private bool Busy(){if(!S.Busy)return false;_session.ShowFlash(PosAppStrings.PosShiftBusyToast);return true;}

  /// <summary>
  /// Действие экрана смены: занятость, вызов ядра, разбор ошибок. needsShift — действие над открытой сменой: без открытой смены —
  /// текст ошибки действия.
  /// </summary>
  private async Task RunAsync(string what,string errorText,Func<string,Task<Func<CashShiftUiState,CashShiftUiState>>> op,bool needsShift=false)
  {
    // Location resolution writes to the snapshot itself, so it runs before the busy check.
    var loc=LocationId();if(loc==null)return;
    // A missing open shift is reported without setting Busy, so another action can still start.
    if(needsShift&&S.Current?.Id==null){S=S with{Error=PosAppStrings.PosShiftActionError};return;}
    if(Busy())return;S=S with{Busy=true,Error=null};
    // The state change runs on the snapshot as it is after the await, with Busy already cleared,
    // so changes made during the call are not lost.
    try{var apply=await op(loc);S=apply(S with{Busy=false});}
    catch(OperationCanceledException){S=S with{Busy=false};throw;}
    catch(Exception ex){_session.Log.Error("shift",what,ex);S=S with{Busy=false,Error=errorText};}
  }
}
