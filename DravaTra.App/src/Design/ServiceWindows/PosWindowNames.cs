/*
 * Maps design-element ids from the service windows (shift, day summary, hall, online orders,
 * delivery and the "More" menu) to the caption that element shows, in the window's language. The
 * whole mapping is one switch expression in Of: most arms read a static PosAppStrings property.
 * Others build a locale-bound text set from shell.Session.Locale or shell.Session.Text on each
 * call, so they follow the session language rather than a cached value. The theme caption instead
 * reads GarvoraLanguage.Current. Callers look up by id, never by the visible header, so renaming a
 * caption leaves the lookup intact.
 */
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.DaySummary;
using DravaTra.Design.Texts;
using DravaTra.ShiftClose;
using DravaTra.ShiftTasks;
using DravaTra.Taking;
using Garvora.UI.Localization;
using Garvora.UI.Strings;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>Подписи элементов отдельных окон — в языке окна (как <c>Localized</c> у
/// <see cref="LocalizedMenuItem"/>, ходит по id, не по заголовку).</summary>
internal static class PosWindowNames
{
    /// <summary>
    /// Returns null for any id not listed, and also for "dmOpenBills" when no names set is passed,
    /// since that caption comes only from names.WindowName("openBills"). Callers must therefore
    /// treat null as "no caption known". Two id pairs share one caption each: "hallTableOpen" and
    /// "rsvOpenTicket", and "hallTableSeat" and "rsvSeat". "dmScreen" joins the touch-screen and
    /// screen-size titles with " · ". For example, with captions "Touch" and "Size" it yields
    /// "Touch · Size". Adding an id means adding an arm here, ahead of the closing discard arm.
    /// </summary>
    internal static string? Of(string id, PosShell shell, PosDesignModeNamesTexts? names = null) => id switch
    {
        // смена
        "shiftOpen" => PosAppStrings.PosOpenShift,
        "shiftMove" => PosAppStrings.PosCashInOut,
        "shiftXReport" => PosAppStrings.PosXReport,
        "shiftClose" => PosAppStrings.PosCloseShift,
        "shiftFiscalOps" => PosFiscalOpsTexts.For(shell.Session.Locale).OpenFromShift,
        "shiftHistory" => PosAppStrings.PosShiftHistory,
        "shiftReportPrint" => PosAppStrings.CashShiftPrintReport,
        "shiftZKkt" => CloseChecklistTexts.ForLocale(shell.Session.Locale).ZKkt,
        // итоги смены
        "daySummaryTotals" => DaySummaryTexts.ForLocale(shell.Session.Locale).Sales,
        "daySummaryHours" => DaySummaryTexts.ForLocale(shell.Session.Locale).ByHour,
        "daySummaryStaff" => DaySummaryTexts.ForLocale(shell.Session.Locale).ByStaff,
        "daySummaryTop" => DaySummaryTexts.ForLocale(shell.Session.Locale).Top,
        // холл
        "hallTabScheme" => PosAppStrings.PosHallTabScheme,
        "hallTabReservations" => PosAppStrings.PosHallTabReservations,
        "hallTabCalls" => PosAppStrings.PosHallTabCalls,
        "hallTableOpen" or "rsvOpenTicket" => PosAppStrings.PosHallRsvOpenTicket,
        "hallTableSeat" or "rsvSeat" => PosAppStrings.PosHallRsvActionSeat,
        "hallTableStart" => PosAppStrings.PosHallSchemeStartOrder,
        "hallZoom" => PosAppStrings.TableStatusFitAll,
        "rsvNew" => PosAppStrings.PosHallRsvNew,
        "rsvPreorder" => PosAppStrings.PreorderRsvButton,
        "rsvConfirm" => PosAppStrings.PosHallRsvActionConfirm,
        "rsvComplete" => PosAppStrings.PosHallRsvActionComplete,
        "rsvNoShow" => PosAppStrings.PosHallRsvActionNoShow,
        "rsvCancel" => PosAppStrings.PosHallRsvActionCancel,
        "rsvShowPast" => PosAppStrings.PosHallRsvShowPast,
        "callAck" => PosAppStrings.PosHallCallAcknowledge,
        // онлайн-заказы
        "onlineSearch" => PosAppStrings.PosOnlineSearchHint,
        "onlineFilter" => PosAppStrings.PosOnlineFilterHandoff,
        "onlineHandover" => PosAppStrings.PosHandOver,
        "onlineRefund" => PosAppStrings.PosRefund,
        // доставка
        "deliveryEdit" => PosDeliveryTexts.ForLocale(shell.Session.Locale).Edit,
        "deliveryCalc" => PosDeliveryTexts.ForLocale(shell.Session.Locale).Calc,
        "deliverySlip" => PosPaperDocs.Label("delivery.slip"),
        // меню «Ещё»
        "dmNewOrder" => PosAppStrings.PosNewOrder,
        "dmCashShift" => PosAppStrings.PosShiftManagement,
        "dmReceipts" => PosAppStrings.PosReceiptsHistory,
        "dmLastReceipt" => PosAppStrings.ServiceLastReceipt,
        "dmPrintDocs" => new PosPrintDocsTexts(shell.Session.Text).MenuEntry,
        "dmOnlineOrders" => PosAppStrings.PosOnlineOrders,
        "dmOpenBills" => names?.WindowName("openBills"),
        "dmWorkspace" => PosAppStrings.WinWorkspaceTitle,
        "dmAutonomy" => PosAppStrings.AutonomyMenuEntry,
        "dmSwitchOperator" => PosAppStrings.PosPinSwitchTitle,
        "dmKktCopy" => PosAppStrings.ServiceKktCopy,
        "dmFiscalOps" => PosFiscalOpsTexts.For(shell.Session.Locale).Title,
        "dmTipsDeclare" => PosAppStrings.ServiceTipsBtn,
        "dmShiftChange" => PosAppStrings.ServiceShiftChangeBtn,
        "dmDebtRepay" => PosAppStrings.StoredValueDebtRepayAction,
        "dmGcSale" => PosAppStrings.StoredValueGcSellAction,
        "dmHall" => PosAppStrings.PosHallPanelTitle,
        "dmStationSet" => PosAppStrings.WinStationSetTitle,
        "shiftTasksOpenSite" => PosShiftTasksTexts.ForLocale(shell.Session.Locale).OpenSite,
        "dmRegisterName" => PosAppStrings.PosRegisterNameLabel,
        "dmLongPress" => new PosPrintDocsTexts(shell.Session.Text).LongPress,
        "dmTheme" => PosThemeStrings.For(GarvoraLanguage.Current).Title,
        "dmScreen" => $"{PosAppStrings.WinTouchScreenTitle} · {PosAppStrings.WinScreenSizeTitle}",
        "dmCustomerScreen" => PosAppStrings.WinCustomerScreenTitle,
        "dmUpdates" => PosAppStrings.UpdateCheck,
        "dmLanguage" => UiStrings.LanguageTitle,
        "dmSupportLog" => PosAppStrings.DiagSelfAction,
        "dmRemoteSupport" => RemoteSupportStrings.SupportTitle,
        _ => null,
    };
}
