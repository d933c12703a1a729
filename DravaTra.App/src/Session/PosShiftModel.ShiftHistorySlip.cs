/*
 * Prints the X or Z report currently shown and builds the labels and messages used on shift slips.
 * PrintReportAsync reads the report from state and takes the location from state, falling back to
 * the report's own non-empty location id; with neither, it does nothing. It then prepares the
 * printer, builds the slip with ReportLabels and Currency, prints it and hands the outcome to
 * NoteSlip. MovementLabels and CategoryNames supply the texts for cash movement slips, and
 * PayableToast turns a supplier payment outcome into a flash message, or null for an unknown
 * outcome.
 */
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Money;
using Garvora.UI.Localization;
namespace DravaTra.App.Session;
/// <summary>Печать сводки смены и подписи чеков смены.</summary>
public sealed partial class PosShiftModel{
  /// <summary>Печать показанного отчёта (X или Z) на принтер точки.</summary>
  public async Task PrintReportAsync(){var view=S.Report;if(view==null)return;var loc=S.LocationId??((view.Report.LocationId is{Length:>0} l)?l:null);if(loc==null)return;var lab=ReportLabels();var (prepared,target)=await PosGuestPaper.PrepareAsync(_session,CashSlips.ReportPrintDoc(view.Kind==ReportKind.Z),loc,null,false,null,null,_session.Life);
    // The Z flag picks the layout both here and in the print doc chosen above, so the two always
    // agree. ShiftSlipTime is passed as the time formatter, so an ISO time that does not parse
    // comes out as empty text rather than an error.
    var doc=CashSlips.CashReport(S.LocationName??"",view.Kind==ReportKind.Z,view.Report,lab,Currency(),ShiftSlipTime,printer:prepared);
    // Each print gets a new operation id from CashSlips.NewOpId. The outcome goes to NoteSlip, so
    // the cashier always sees a flash for queued, failed or printed.
    var r=await PosGuestPaper.PrintAsync(_session,prepared,loc,doc,CashSlips.NewOpId(),_session.PrecheckText(),null,target,_session.Life);NoteSlip(r);}

  /// <summary>Подписи чека отчёта X/Z.</summary>
  internal static CashReportPrintLabels ReportLabels()=>new(PosAppStrings.PosXReport,PosAppStrings.PosZReport,PosAppStrings.PosShiftCashierLabel,PosAppStrings.PosShiftOpenedAt,PosAppStrings.PosShiftClosedAt,
    PosAppStrings.PosOpeningFloat,PosAppStrings.PosSalesCash,PosAppStrings.PosSalesCard,PosAppStrings.PosSalesOther,PosAppStrings.PosGrossSales,PosAppStrings.CashShiftTips,PosAppStrings.CashShiftAddOnTax,PosAppStrings.CashShiftNetSales,
    PosAppStrings.CashShiftServiceCharge,PosAppStrings.CashShiftCompanionFees,PosAppStrings.PosPayInTotal,PosAppStrings.PosPayOutTotal,PosAppStrings.PosDropsTotal,PosAppStrings.PosExpectedCash,PosAppStrings.PosCountedCash,
    PosAppStrings.PosExactMatch,PosAppStrings.PosShortage,PosAppStrings.PosOverage,"***")
    {CashRounding=PayOptionsTexts.ForLocale(GarvoraLanguage.Current).PaperReportRounding,Donations=PayOptionsTexts.ForLocale(GarvoraLanguage.Current).PaperReportDonations};

  /// <summary>Имена категорий движения наличных по их ключам.</summary>
  public static IReadOnlyDictionary<string,string> CategoryNames()=>new Dictionary<string,string>{
    ["supplier_payment"]=PosAppStrings.CashShiftSupplierPayout,["bank_deposit"]=PosAppStrings.CashShiftCatBankDeposit,
    ["owner_draw"]=PosAppStrings.CashShiftCatOwnerDraw,["owner_contribution"]=PosAppStrings.CashShiftCatOwnerContribution,
    ["change"]=PosAppStrings.CashShiftCatChange,["guest_refund"]=PosAppStrings.CashShiftCatGuestRefund,
    ["receipt_refund"]=PosAppStrings.CashShiftCatReceiptRefund,["other"]=PosAppStrings.CashShiftCatOther};

  /// <summary>Подписи чека движения наличных: виды движения и имена категорий.</summary>
  internal static MovementSlipLabels MovementLabels()=>new(PosAppStrings.CashShiftSlipTitle,PosAppStrings.CashShiftSlipType,PosAppStrings.CashShiftCategory,PosAppStrings.CashShiftSlipCounterparty,PosAppStrings.CashShiftSlipDocNumber,
    PosAppStrings.CashShiftDepositDoc,PosAppStrings.PosAmount,PosAppStrings.CashShiftSlipComment,PosAppStrings.PosShiftCashierLabel,PosAppStrings.BillPaperDate,PosAppStrings.CashShiftSlipSignGave,PosAppStrings.CashShiftSlipSignGot,
    new Dictionary<CashMovementType,string>{[CashMovementType.PayIn]=PosAppStrings.PosMovementPayIn,[CashMovementType.PayOut]=PosAppStrings.PosMovementPayOut,[CashMovementType.Drop]=PosAppStrings.PosMovementDrop},CategoryNames());

  /// <summary>
  /// With no currency in state this returns an empty string instead of null, so the slip builders
  /// always get text.
  /// </summary>
  private string Currency()=>S.LocationCurrency??"";

  /// <summary>Подпись результата проведения платежа поставщику; неизвестный исход — без сообщения.</summary>
  private static string? PayableToast(PayableOutcome o)=>o switch
  {PayableOutcome.Posted=>PosAppStrings.CashShiftPayablePosted,PayableOutcome.Forbidden=>PosAppStrings.CashShiftPayableNoRights,
    PayableOutcome.NotSupplier=>PosAppStrings.CashShiftPayableNotSupplier,PayableOutcome.Offline=>PosAppStrings.CashShiftPayableOffline,
    PayableOutcome.Failed=>PosAppStrings.CashShiftPayableFailed,_=>null};

  /// <summary>
  /// Queued and Failed each get their own message, and a failure carries its reason into the text.
  /// Any other outcome falls to the default and is shown as printed.
  /// </summary>
  private void NoteSlip(PrecheckOutcome o)=>_session.ShowFlash(o switch{PrecheckOutcome.Queued=>PosAppStrings.CashShiftPrintQueued,PrecheckOutcome.Failed f=>PosAppStrings.BillPrintFailed(f.Reason),_=>PosAppStrings.CashShiftPrintedOk});
}
