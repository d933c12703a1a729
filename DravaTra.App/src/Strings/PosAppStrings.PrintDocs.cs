/*
 * Exposes the print-document settings texts as static members of PosAppStrings, each getting its
 * text at call time from Table. Plain properties call Table.Get with a key string equal to the
 * property's own name. The three members that take an argument call Table.Format with the key and
 * one value passed under a name. Every member is expression-bodied, so nothing is stored in this
 * class: each read runs the lookup again, and a caller that keeps a returned string keeps only the
 * text that one call produced.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    /// <summary>
    /// Each key literal repeats its property name character for character, but the two are not
    /// linked. Renaming a property with an editor leaves the old key string in place, so a rename
    /// that should also change the lookup needs the literal edited too. For example,
    /// PrintDocsItemsSize passes "PrintDocsItemsSize" to Table.Get on every read.
    /// </summary>
    public static string PrintDocsItemsSize => Table.Get("PrintDocsItemsSize");
    /// <summary>
    /// The four size options run Small, Normal, Large, Xl. The font-size hint keys further down
    /// reuse exactly these four suffixes, so a size option and its hint can be paired by suffix
    /// when adding a fifth size.
    /// </summary>
    public static string PrintDocsSizeSmall => Table.Get("PrintDocsSizeSmall");
    public static string PrintDocsSizeNormal => Table.Get("PrintDocsSizeNormal");
    public static string PrintDocsSizeLarge => Table.Get("PrintDocsSizeLarge");
    public static string PrintDocsSizeXl => Table.Get("PrintDocsSizeXl");
    /// <summary>
    /// Less and More are keys separate from the four size options above; adding a size does not
    /// touch them.
    /// </summary>
    public static string PrintDocsFontSizeLess => Table.Get("PrintDocsFontSizeLess");
    public static string PrintDocsFontSizeMore => Table.Get("PrintDocsFontSizeMore");
    /// <summary>
    /// One hint key per size option, named with the same suffix as its option key above; a new size
    /// needs both keys added.
    /// </summary>
    public static string PrintDocsFontSizeHintSmall => Table.Get("PrintDocsFontSizeHintSmall");
    public static string PrintDocsFontSizeHintNormal => Table.Get("PrintDocsFontSizeHintNormal");
    public static string PrintDocsFontSizeHintLarge => Table.Get("PrintDocsFontSizeHintLarge");
    public static string PrintDocsFontSizeHintXl => Table.Get("PrintDocsFontSizeHintXl");
    /// <summary>
    /// The face label is followed by two option keys, A and B; only these two face options have
    /// keys here.
    /// </summary>
    public static string PrintDocsFontFace => Table.Get("PrintDocsFontFace");
    public static string PrintDocsFontA => Table.Get("PrintDocsFontA");
    public static string PrintDocsFontB => Table.Get("PrintDocsFontB");
    /// <summary>
    /// The rotate label has its own hint key, stored under the same stem with "Hint" appended.
    /// </summary>
    public static string PrintDocsRotate => Table.Get("PrintDocsRotate");
    public static string PrintDocsRotateHint => Table.Get("PrintDocsRotateHint");
    /// <summary>
    /// Header and footer each follow the label-plus-Hint pairing used throughout this class; the
    /// NoText key that follows is shared, with no header or footer prefix of its own.
    /// </summary>
    public static string PrintDocsHeader => Table.Get("PrintDocsHeader");
    public static string PrintDocsHeaderHint => Table.Get("PrintDocsHeaderHint");
    public static string PrintDocsFooter => Table.Get("PrintDocsFooter");
    public static string PrintDocsFooterHint => Table.Get("PrintDocsFooterHint");
    public static string PrintDocsNoText => Table.Get("PrintDocsNoText");
    /// <summary>
    /// One channel label, then five option keys: All plus four specific channels. Adding a channel
    /// means adding another key in the same PrintDocsChannel prefix pattern.
    /// </summary>
    public static string PrintDocsChannel => Table.Get("PrintDocsChannel");
    public static string PrintDocsChannelAll => Table.Get("PrintDocsChannelAll");
    public static string PrintDocsChannelHall => Table.Get("PrintDocsChannelHall");
    public static string PrintDocsChannelTakeaway => Table.Get("PrintDocsChannelTakeaway");
    public static string PrintDocsChannelDelivery => Table.Get("PrintDocsChannelDelivery");
    public static string PrintDocsChannelAggregator => Table.Get("PrintDocsChannelAggregator");
    /// <summary>
    /// Top and bottom name the two image positions; the action and state keys after them carry no
    /// position in their names, so the same text serves both positions.
    /// </summary>
    public static string PrintDocsImageTop => Table.Get("PrintDocsImageTop");
    public static string PrintDocsImageBottom => Table.Get("PrintDocsImageBottom");
    public static string PrintDocsImageUpload => Table.Get("PrintDocsImageUpload");
    public static string PrintDocsImageRemove => Table.Get("PrintDocsImageRemove");
    public static string PrintDocsImageLogo => Table.Get("PrintDocsImageLogo");
    public static string PrintDocsImageNone => Table.Get("PrintDocsImageNone");
    public static string PrintDocsImageFailed => Table.Get("PrintDocsImageFailed");
    /// <summary>
    /// Passes n under the name "n" as a single name-value tuple. The parameter is object, so an int
    /// argument is boxed. For example, PrintDocsImageLimit(2) calls
    /// Table.Format("PrintDocsImageLimit", ("n", 2)); the name string here should stay in step with
    /// the stored text for this key.
    /// </summary>
    public static string PrintDocsImageLimit(object n) => Table.Format("PrintDocsImageLimit", ("n", n));
    /// <summary>
    /// Six language-choice keys: Primary, Second, Location, Ui, Guest and None, each a separate
    /// lookup with no argument.
    /// </summary>
    public static string PrintDocsLangPrimary => Table.Get("PrintDocsLangPrimary");
    public static string PrintDocsLangSecond => Table.Get("PrintDocsLangSecond");
    public static string PrintDocsLangLocation => Table.Get("PrintDocsLangLocation");
    public static string PrintDocsLangUi => Table.Get("PrintDocsLangUi");
    public static string PrintDocsLangGuest => Table.Get("PrintDocsLangGuest");
    public static string PrintDocsLangNone => Table.Get("PrintDocsLangNone");
    /// <summary>
    /// Printer label, then three fixed choice keys, ByStation, Role and Ask; the group choice that
    /// follows is the only printer text that takes a value.
    /// </summary>
    public static string PrintDocsPrinter => Table.Get("PrintDocsPrinter");
    public static string PrintDocsPrinterByStation => Table.Get("PrintDocsPrinterByStation");
    public static string PrintDocsPrinterRole => Table.Get("PrintDocsPrinterRole");
    public static string PrintDocsPrinterAsk => Table.Get("PrintDocsPrinterAsk");
    /// <summary>
    /// Passes the group name under "name", unlike the other two formatted members, which use "n".
    /// Any object is accepted; Table.Format receives the key and the single tuple ("name", name).
    /// </summary>
    public static string PrintDocsPrinterGroup(object name) => Table.Format("PrintDocsPrinterGroup", ("name", name));
    /// <summary>
    /// Copies and Enabled are plain labels with no hint keys beside them.
    /// </summary>
    public static string PrintDocsCopies => Table.Get("PrintDocsCopies");
    public static string PrintDocsEnabled => Table.Get("PrintDocsEnabled");
    /// <summary>
    /// Paper width has an Auto option key and a Hint key; the width value itself is not part of any
    /// of these texts.
    /// </summary>
    public static string PrintDocsPaperWidth => Table.Get("PrintDocsPaperWidth");
    public static string PrintDocsPaperAuto => Table.Get("PrintDocsPaperAuto");
    public static string PrintDocsPaperHint => Table.Get("PrintDocsPaperHint");
    /// <summary>
    /// AutoHint and AutoNone are separate keys from the paper Auto option above, though both use
    /// "Auto" in their names.
    /// </summary>
    public static string PrintDocsAutoHint => Table.Get("PrintDocsAutoHint");
    public static string PrintDocsAutoNone => Table.Get("PrintDocsAutoNone");
    /// <summary>
    /// The preview label is a plain lookup; the width variant on the next member is the formatted
    /// one.
    /// </summary>
    public static string PrintDocsPreview => Table.Get("PrintDocsPreview");
    /// <summary>
    /// Same call shape as PrintDocsImageLimit: one value under "n". For example,
    /// PrintDocsPreviewWidth(58) calls Table.Format("PrintDocsPreviewWidth", ("n", 58)).
    /// </summary>
    public static string PrintDocsPreviewWidth(object n) => Table.Format("PrintDocsPreviewWidth", ("n", n));
    /// <summary>
    /// The test-print action key is followed by five outcome keys, Ok, Queued, NoPrinter, NoBridge
    /// and Failed. Each outcome has its own text, so a new outcome needs its own key here.
    /// </summary>
    public static string PrintDocsTestPrint => Table.Get("PrintDocsTestPrint");
    public static string PrintDocsTestOk => Table.Get("PrintDocsTestOk");
    public static string PrintDocsTestQueued => Table.Get("PrintDocsTestQueued");
    public static string PrintDocsTestNoPrinter => Table.Get("PrintDocsTestNoPrinter");
    public static string PrintDocsTestNoBridge => Table.Get("PrintDocsTestNoBridge");
    public static string PrintDocsTestFailed => Table.Get("PrintDocsTestFailed");
    /// <summary>
    /// Save-flow keys: the action, then Saved, Pending, Approve, Denied, SaveFailed and Conflict as
    /// separate texts. SaveFailed and the generic-looking Conflict are distinct keys, so the two
    /// cases can carry different wording.
    /// </summary>
    public static string PrintDocsSave => Table.Get("PrintDocsSave");
    public static string PrintDocsSaved => Table.Get("PrintDocsSaved");
    public static string PrintDocsPending => Table.Get("PrintDocsPending");
    public static string PrintDocsApprove => Table.Get("PrintDocsApprove");
    public static string PrintDocsDenied => Table.Get("PrintDocsDenied");
    public static string PrintDocsSaveFailed => Table.Get("PrintDocsSaveFailed");
    public static string PrintDocsConflict => Table.Get("PrintDocsConflict");
    /// <summary>
    /// Three status texts with no shared suffix: ListEmpty, Planned and NotOnRegister.
    /// </summary>
    public static string PrintDocsListEmpty => Table.Get("PrintDocsListEmpty");
    public static string PrintDocsPlanned => Table.Get("PrintDocsPlanned");
    public static string PrintDocsNotOnRegister => Table.Get("PrintDocsNotOnRegister");
    /// <summary>
    /// Discard prompt keys: a title and two choices, Keep and Drop, each fetched independently.
    /// </summary>
    public static string PrintDocsDiscardTitle => Table.Get("PrintDocsDiscardTitle");
    public static string PrintDocsDiscardKeep => Table.Get("PrintDocsDiscardKeep");
    public static string PrintDocsDiscardDrop => Table.Get("PrintDocsDiscardDrop");
    /// <summary>
    /// Cloud texts and local texts use separate prefixes. The local drop has its own action,
    /// confirm and confirm-yes keys, plus Keep, so the confirm step's wording can differ from the
    /// action label.
    /// </summary>
    public static string PrintDocsCloudRefused => Table.Get("PrintDocsCloudRefused");
    public static string PrintDocsCloudNoFile => Table.Get("PrintDocsCloudNoFile");
    public static string PrintDocsLocalDrop => Table.Get("PrintDocsLocalDrop");
    public static string PrintDocsLocalDropConfirm => Table.Get("PrintDocsLocalDropConfirm");
    public static string PrintDocsLocalDropYes => Table.Get("PrintDocsLocalDropYes");
    public static string PrintDocsLocalKeep => Table.Get("PrintDocsLocalKeep");
    /// <summary>
    /// Six group keys: Pos, Kitchen, Delivery, Money, Hotel and System. Every document key below
    /// uses one of these six names as the segment after PrintDocsDoc, so the group of a document
    /// can be read from its key.
    /// </summary>
    public static string PrintDocsGroupPos => Table.Get("PrintDocsGroupPos");
    public static string PrintDocsGroupKitchen => Table.Get("PrintDocsGroupKitchen");
    public static string PrintDocsGroupDelivery => Table.Get("PrintDocsGroupDelivery");
    public static string PrintDocsGroupMoney => Table.Get("PrintDocsGroupMoney");
    public static string PrintDocsGroupHotel => Table.Get("PrintDocsGroupHotel");
    public static string PrintDocsGroupSystem => Table.Get("PrintDocsGroupSystem");
    /// <summary>
    /// Each document has a title key and a hint key with the same stem plus "Hint", always
    /// adjacent. A new document therefore needs two properties and two keys. The Pos group has nine
    /// documents, Precheck through Wifi.
    /// </summary>
    public static string PrintDocsDocPosPrecheck => Table.Get("PrintDocsDocPosPrecheck");
    public static string PrintDocsDocPosPrecheckHint => Table.Get("PrintDocsDocPosPrecheckHint");
    public static string PrintDocsDocPosGuestMemo => Table.Get("PrintDocsDocPosGuestMemo");
    public static string PrintDocsDocPosGuestMemoHint => Table.Get("PrintDocsDocPosGuestMemoHint");
    public static string PrintDocsDocPosReceiptCopy => Table.Get("PrintDocsDocPosReceiptCopy");
    public static string PrintDocsDocPosReceiptCopyHint => Table.Get("PrintDocsDocPosReceiptCopyHint");
    public static string PrintDocsDocPosRefundCopy => Table.Get("PrintDocsDocPosRefundCopy");
    public static string PrintDocsDocPosRefundCopyHint => Table.Get("PrintDocsDocPosRefundCopyHint");
    public static string PrintDocsDocPosGiftReceipt => Table.Get("PrintDocsDocPosGiftReceipt");
    public static string PrintDocsDocPosGiftReceiptHint => Table.Get("PrintDocsDocPosGiftReceiptHint");
    public static string PrintDocsDocPosOrderTicket => Table.Get("PrintDocsDocPosOrderTicket");
    public static string PrintDocsDocPosOrderTicketHint => Table.Get("PrintDocsDocPosOrderTicketHint");
    public static string PrintDocsDocPosWaitlistTicket => Table.Get("PrintDocsDocPosWaitlistTicket");
    public static string PrintDocsDocPosWaitlistTicketHint => Table.Get("PrintDocsDocPosWaitlistTicketHint");
    public static string PrintDocsDocPosVoucher => Table.Get("PrintDocsDocPosVoucher");
    public static string PrintDocsDocPosVoucherHint => Table.Get("PrintDocsDocPosVoucherHint");
    public static string PrintDocsDocPosWifi => Table.Get("PrintDocsDocPosWifi");
    public static string PrintDocsDocPosWifiHint => Table.Get("PrintDocsDocPosWifiHint");
    /// <summary>
    /// Kitchen group, eight documents from Ticket to Stoplist, each again a title-and-Hint pair.
    /// </summary>
    public static string PrintDocsDocKitchenTicket => Table.Get("PrintDocsDocKitchenTicket");
    public static string PrintDocsDocKitchenTicketHint => Table.Get("PrintDocsDocKitchenTicketHint");
    public static string PrintDocsDocKitchenReprint => Table.Get("PrintDocsDocKitchenReprint");
    public static string PrintDocsDocKitchenReprintHint => Table.Get("PrintDocsDocKitchenReprintHint");
    public static string PrintDocsDocKitchenOrderCopy => Table.Get("PrintDocsDocKitchenOrderCopy");
    public static string PrintDocsDocKitchenOrderCopyHint => Table.Get("PrintDocsDocKitchenOrderCopyHint");
    public static string PrintDocsDocKitchenMessage => Table.Get("PrintDocsDocKitchenMessage");
    public static string PrintDocsDocKitchenMessageHint => Table.Get("PrintDocsDocKitchenMessageHint");
    public static string PrintDocsDocKitchenMove => Table.Get("PrintDocsDocKitchenMove");
    public static string PrintDocsDocKitchenMoveHint => Table.Get("PrintDocsDocKitchenMoveHint");
    public static string PrintDocsDocKitchenExpo => Table.Get("PrintDocsDocKitchenExpo");
    public static string PrintDocsDocKitchenExpoHint => Table.Get("PrintDocsDocKitchenExpoHint");
    public static string PrintDocsDocKitchenCourse => Table.Get("PrintDocsDocKitchenCourse");
    public static string PrintDocsDocKitchenCourseHint => Table.Get("PrintDocsDocKitchenCourseHint");
    public static string PrintDocsDocKitchenStoplist => Table.Get("PrintDocsDocKitchenStoplist");
    public static string PrintDocsDocKitchenStoplistHint => Table.Get("PrintDocsDocKitchenStoplistHint");
    /// <summary>
    /// Delivery group, three documents: Slip, Manifest and Label.
    /// </summary>
    public static string PrintDocsDocDeliverySlip => Table.Get("PrintDocsDocDeliverySlip");
    public static string PrintDocsDocDeliverySlipHint => Table.Get("PrintDocsDocDeliverySlipHint");
    public static string PrintDocsDocDeliveryManifest => Table.Get("PrintDocsDocDeliveryManifest");
    public static string PrintDocsDocDeliveryManifestHint => Table.Get("PrintDocsDocDeliveryManifestHint");
    public static string PrintDocsDocDeliveryLabel => Table.Get("PrintDocsDocDeliveryLabel");
    public static string PrintDocsDocDeliveryLabelHint => Table.Get("PrintDocsDocDeliveryLabelHint");
    /// <summary>
    /// Money group, ten documents. XReport and ZReport keys differ only in one letter, so a swapped
    /// literal there would still compile and just return the other report's text.
    /// </summary>
    public static string PrintDocsDocMoneyXReport => Table.Get("PrintDocsDocMoneyXReport");
    public static string PrintDocsDocMoneyXReportHint => Table.Get("PrintDocsDocMoneyXReportHint");
    public static string PrintDocsDocMoneyZReport => Table.Get("PrintDocsDocMoneyZReport");
    public static string PrintDocsDocMoneyZReportHint => Table.Get("PrintDocsDocMoneyZReportHint");
    public static string PrintDocsDocMoneyDaySummary => Table.Get("PrintDocsDocMoneyDaySummary");
    public static string PrintDocsDocMoneyDaySummaryHint => Table.Get("PrintDocsDocMoneyDaySummaryHint");
    public static string PrintDocsDocMoneyWaiterReport => Table.Get("PrintDocsDocMoneyWaiterReport");
    public static string PrintDocsDocMoneyWaiterReportHint => Table.Get("PrintDocsDocMoneyWaiterReportHint");
    public static string PrintDocsDocMoneyCashIn => Table.Get("PrintDocsDocMoneyCashIn");
    public static string PrintDocsDocMoneyCashInHint => Table.Get("PrintDocsDocMoneyCashInHint");
    public static string PrintDocsDocMoneyCashOut => Table.Get("PrintDocsDocMoneyCashOut");
    public static string PrintDocsDocMoneyCashOutHint => Table.Get("PrintDocsDocMoneyCashOutHint");
    public static string PrintDocsDocMoneyOpenBills => Table.Get("PrintDocsDocMoneyOpenBills");
    public static string PrintDocsDocMoneyOpenBillsHint => Table.Get("PrintDocsDocMoneyOpenBillsHint");
    public static string PrintDocsDocMoneyWriteoff => Table.Get("PrintDocsDocMoneyWriteoff");
    public static string PrintDocsDocMoneyWriteoffHint => Table.Get("PrintDocsDocMoneyWriteoffHint");
    public static string PrintDocsDocMoneyStaffMeal => Table.Get("PrintDocsDocMoneyStaffMeal");
    public static string PrintDocsDocMoneyStaffMealHint => Table.Get("PrintDocsDocMoneyStaffMealHint");
    public static string PrintDocsDocMoneyTimesheet => Table.Get("PrintDocsDocMoneyTimesheet");
    public static string PrintDocsDocMoneyTimesheetHint => Table.Get("PrintDocsDocMoneyTimesheetHint");
    /// <summary>
    /// Hotel group, nine documents from Folio to Minibar, following the same title-and-Hint
    /// pairing.
    /// </summary>
    public static string PrintDocsDocHotelFolio => Table.Get("PrintDocsDocHotelFolio");
    public static string PrintDocsDocHotelFolioHint => Table.Get("PrintDocsDocHotelFolioHint");
    public static string PrintDocsDocHotelRoomCharge => Table.Get("PrintDocsDocHotelRoomCharge");
    public static string PrintDocsDocHotelRoomChargeHint => Table.Get("PrintDocsDocHotelRoomChargeHint");
    public static string PrintDocsDocHotelWelcome => Table.Get("PrintDocsDocHotelWelcome");
    public static string PrintDocsDocHotelWelcomeHint => Table.Get("PrintDocsDocHotelWelcomeHint");
    public static string PrintDocsDocHotelCheckout => Table.Get("PrintDocsDocHotelCheckout");
    public static string PrintDocsDocHotelCheckoutHint => Table.Get("PrintDocsDocHotelCheckoutHint");
    public static string PrintDocsDocHotelDeposit => Table.Get("PrintDocsDocHotelDeposit");
    public static string PrintDocsDocHotelDepositHint => Table.Get("PrintDocsDocHotelDepositHint");
    public static string PrintDocsDocHotelBreakfast => Table.Get("PrintDocsDocHotelBreakfast");
    public static string PrintDocsDocHotelBreakfastHint => Table.Get("PrintDocsDocHotelBreakfastHint");
    public static string PrintDocsDocHotelRoomCard => Table.Get("PrintDocsDocHotelRoomCard");
    public static string PrintDocsDocHotelRoomCardHint => Table.Get("PrintDocsDocHotelRoomCardHint");
    public static string PrintDocsDocHotelServiceRequest => Table.Get("PrintDocsDocHotelServiceRequest");
    public static string PrintDocsDocHotelServiceRequestHint => Table.Get("PrintDocsDocHotelServiceRequestHint");
    public static string PrintDocsDocHotelMinibar => Table.Get("PrintDocsDocHotelMinibar");
    public static string PrintDocsDocHotelMinibarHint => Table.Get("PrintDocsDocHotelMinibarHint");
    /// <summary>
    /// The System group has one document, the test page, with its hint.
    /// </summary>
    public static string PrintDocsDocSystemTestPage => Table.Get("PrintDocsDocSystemTestPage");
    public static string PrintDocsDocSystemTestPageHint => Table.Get("PrintDocsDocSystemTestPageHint");
    /// <summary>
    /// Block keys have no Hint twins and no group segment in their names. Which document shows
    /// which block is not encoded in these keys, so related blocks such as the three signature keys
    /// sit apart in the list.
    /// </summary>
    public static string PrintDocsBlockTips => Table.Get("PrintDocsBlockTips");
    public static string PrintDocsBlockPayQr => Table.Get("PrintDocsBlockPayQr");
    public static string PrintDocsBlockBillCode => Table.Get("PrintDocsBlockBillCode");
    public static string PrintDocsBlockMergeLines => Table.Get("PrintDocsBlockMergeLines");
    public static string PrintDocsBlockBigTotal => Table.Get("PrintDocsBlockBigTotal");
    public static string PrintDocsBlockFooterCode => Table.Get("PrintDocsBlockFooterCode");
    public static string PrintDocsBlockTipLine => Table.Get("PrintDocsBlockTipLine");
    public static string PrintDocsBlockSignature => Table.Get("PrintDocsBlockSignature");
    public static string PrintDocsBlockRush => Table.Get("PrintDocsBlockRush");
    public static string PrintDocsBlockTable => Table.Get("PrintDocsBlockTable");
    public static string PrintDocsBlockWaiter => Table.Get("PrintDocsBlockWaiter");
    public static string PrintDocsBlockTime => Table.Get("PrintDocsBlockTime");
    public static string PrintDocsBlockOrderType => Table.Get("PrintDocsBlockOrderType");
    public static string PrintDocsBlockGuests => Table.Get("PrintDocsBlockGuests");
    /// <summary>
    /// OtherStations is a separate block key from the station sample keys further down; neither
    /// refers to the other.
    /// </summary>
    public static string PrintDocsBlockOtherStations => Table.Get("PrintDocsBlockOtherStations");
    public static string PrintDocsBlockItems => Table.Get("PrintDocsBlockItems");
    public static string PrintDocsBlockRoute => Table.Get("PrintDocsBlockRoute");
    public static string PrintDocsBlockHours => Table.Get("PrintDocsBlockHours");
    public static string PrintDocsBlockByStaff => Table.Get("PrintDocsBlockByStaff");
    public static string PrintDocsBlockTop => Table.Get("PrintDocsBlockTop");
    public static string PrintDocsBlockMeals => Table.Get("PrintDocsBlockMeals");
    public static string PrintDocsBlockGuestName => Table.Get("PrintDocsBlockGuestName");
    public static string PrintDocsBlockDetails => Table.Get("PrintDocsBlockDetails");
    public static string PrintDocsBlockPayments => Table.Get("PrintDocsBlockPayments");
    public static string PrintDocsBlockPositions => Table.Get("PrintDocsBlockPositions");
    public static string PrintDocsBlockStub => Table.Get("PrintDocsBlockStub");
    public static string PrintDocsBlockStayQr => Table.Get("PrintDocsBlockStayQr");
    public static string PrintDocsBlockPin => Table.Get("PrintDocsBlockPin");
    public static string PrintDocsBlockWifi => Table.Get("PrintDocsBlockWifi");
    public static string PrintDocsBlockBreakfast => Table.Get("PrintDocsBlockBreakfast");
    public static string PrintDocsBlockGuestSignature => Table.Get("PrintDocsBlockGuestSignature");
    public static string PrintDocsBlockStay => Table.Get("PrintDocsBlockStay");
    /// <summary>
    /// CashierSignature and GuestSignature are separate keys from the plain Signature block above,
    /// so each can carry its own wording.
    /// </summary>
    public static string PrintDocsBlockCashierSignature => Table.Get("PrintDocsBlockCashierSignature");
    public static string PrintDocsBlockPerGuest => Table.Get("PrintDocsBlockPerGuest");
    /// <summary>
    /// BreakfastHours as a block key is distinct from the sample key of the same ending below; the
    /// two are looked up under different full keys.
    /// </summary>
    public static string PrintDocsBlockBreakfastHours => Table.Get("PrintDocsBlockBreakfastHours");
    public static string PrintDocsBlockPlan => Table.Get("PrintDocsBlockPlan");
    public static string PrintDocsBlockDates => Table.Get("PrintDocsBlockDates");
    public static string PrintDocsBlockNote => Table.Get("PrintDocsBlockNote");
    public static string PrintDocsBlockAssignee => Table.Get("PrintDocsBlockAssignee");
    public static string PrintDocsBlockCheck => Table.Get("PrintDocsBlockCheck");
    public static string PrintDocsBlockRefilledBy => Table.Get("PrintDocsBlockRefilledBy");
    /// <summary>
    /// Nine event keys, named by subject and then action: Order, Shift, Cash and Guest.
    /// OrderCreated comes after OrderSent and OrderPaid here, so list order does not follow the
    /// event sequence.
    /// </summary>
    public static string PrintDocsEventOrderSent => Table.Get("PrintDocsEventOrderSent");
    public static string PrintDocsEventOrderPaid => Table.Get("PrintDocsEventOrderPaid");
    public static string PrintDocsEventOrderCreated => Table.Get("PrintDocsEventOrderCreated");
    public static string PrintDocsEventOrderReady => Table.Get("PrintDocsEventOrderReady");
    public static string PrintDocsEventShiftOpened => Table.Get("PrintDocsEventShiftOpened");
    public static string PrintDocsEventShiftClosed => Table.Get("PrintDocsEventShiftClosed");
    public static string PrintDocsEventCashMoved => Table.Get("PrintDocsEventCashMoved");
    public static string PrintDocsEventGuestCheckin => Table.Get("PrintDocsEventGuestCheckin");
    public static string PrintDocsEventGuestCheckout => Table.Get("PrintDocsEventGuestCheckout");
    /// <summary>
    /// Sample keys follow. KhachapuriAdjaruli and Khachapuri are two separate keys, so changing the
    /// text of one does not change the other.
    /// </summary>
    public static string PrintDocsSampleKhachapuriAdjaruli => Table.Get("PrintDocsSampleKhachapuriAdjaruli");
    public static string PrintDocsSampleKhachapuri => Table.Get("PrintDocsSampleKhachapuri");
    public static string PrintDocsSampleMtsvadi => Table.Get("PrintDocsSampleMtsvadi");
    public static string PrintDocsSampleLemonade => Table.Get("PrintDocsSampleLemonade");
    public static string PrintDocsSampleKhinkali => Table.Get("PrintDocsSampleKhinkali");
    public static string PrintDocsSampleLobio => Table.Get("PrintDocsSampleLobio");
    public static string PrintDocsSampleOmelette => Table.Get("PrintDocsSampleOmelette");
    public static string PrintDocsSampleCoffee => Table.Get("PrintDocsSampleCoffee");
    public static string PrintDocsSampleMineralWater => Table.Get("PrintDocsSampleMineralWater");
    public static string PrintDocsSampleCola => Table.Get("PrintDocsSampleCola");
    public static string PrintDocsSampleChocolate => Table.Get("PrintDocsSampleChocolate");
    /// <summary>
    /// ExtraEgg, Medium, NoButter, NoOnion and NutAllergy are sample keys with no modifier or
    /// allergy segment in their names, unlike the station keys that follow.
    /// </summary>
    public static string PrintDocsSampleExtraEgg => Table.Get("PrintDocsSampleExtraEgg");
    public static string PrintDocsSampleMedium => Table.Get("PrintDocsSampleMedium");
    public static string PrintDocsSampleNoButter => Table.Get("PrintDocsSampleNoButter");
    public static string PrintDocsSampleNoOnion => Table.Get("PrintDocsSampleNoOnion");
    public static string PrintDocsSampleNutAllergy => Table.Get("PrintDocsSampleNutAllergy");
    /// <summary>
    /// Three sample keys carry a Station segment, while Bar and Bread after them do not, even
    /// though the names sit together.
    /// </summary>
    public static string PrintDocsSampleStationHot => Table.Get("PrintDocsSampleStationHot");
    public static string PrintDocsSampleStationGrill => Table.Get("PrintDocsSampleStationGrill");
    public static string PrintDocsSampleStationKitchen => Table.Get("PrintDocsSampleStationKitchen");
    public static string PrintDocsSampleBar => Table.Get("PrintDocsSampleBar");
    public static string PrintDocsSampleBread => Table.Get("PrintDocsSampleBread");
    public static string PrintDocsSampleSpoiled => Table.Get("PrintDocsSampleSpoiled");
    /// <summary>
    /// Address and BreakfastHours samples are single lookups with no value passed in.
    /// </summary>
    public static string PrintDocsSampleAddress => Table.Get("PrintDocsSampleAddress");
    public static string PrintDocsSampleBreakfastHours => Table.Get("PrintDocsSampleBreakfastHours");
    /// <summary>
    /// Four person-name sample keys, two of them differing only by a doubled letter; each is its
    /// own key and must be edited separately.
    /// </summary>
    public static string PrintDocsSampleNino => Table.Get("PrintDocsSampleNino");
    public static string PrintDocsSampleGiorgi => Table.Get("PrintDocsSampleGiorgi");
    public static string PrintDocsSampleAna => Table.Get("PrintDocsSampleAna");
    public static string PrintDocsSampleAnna => Table.Get("PrintDocsSampleAnna");
    /// <summary>
    /// GuestName and Guest are distinct sample keys, even though one name contains the other.
    /// </summary>
    public static string PrintDocsSampleGuestName => Table.Get("PrintDocsSampleGuestName");
    public static string PrintDocsSampleGuest => Table.Get("PrintDocsSampleGuest");
}
