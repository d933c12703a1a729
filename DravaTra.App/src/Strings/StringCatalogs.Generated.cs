#pragma warning disable 1591

using Garvora.UI.Localization;

namespace DravaTra.App.Strings
{
    /// Strongly-typed string access, one member per catalogue key.
    public static partial class PosAppStrings
    {
        /// <summary>
        /// Calls Table.Get on every read and stores nothing, so two reads are two separate lookups.
        /// The key literal is spelled the same as the property name, and every plain property below
        /// follows this pattern. The name and the key are still independent: renaming the property
        /// in code leaves the key it reads unchanged, and a changed key must be edited in the
        /// string literal.
        /// </summary>
        public static string DesignModeNamesWindowReceipts
        {
            get { return Table.Get("DesignModeNamesWindowReceipts"); }
        }

        /// <summary>
        /// The window-name properties in this run differ only in their key literal. Adding a window
        /// name means adding a property with a matching catalogue entry, because nothing here
        /// builds keys dynamically.
        /// </summary>
        public static string DesignModeNamesWindowCashShift
        {
            get { return Table.Get("DesignModeNamesWindowCashShift"); }
        }

        public static string DesignModeNamesWindowHall
        {
            get { return Table.Get("DesignModeNamesWindowHall"); }
        }

        public static string DesignModeNamesWindowOnlineOrders
        {
            get { return Table.Get("DesignModeNamesWindowOnlineOrders"); }
        }

        public static string DesignModeNamesWindowDeviceMenu
        {
            get { return Table.Get("DesignModeNamesWindowDeviceMenu"); }
        }

        public static string DesignModeNamesWindowDialogs
        {
            get { return Table.Get("DesignModeNamesWindowDialogs"); }
        }

        public static string DesignModeNamesWindowCustomerScreen
        {
            get { return Table.Get("DesignModeNamesWindowCustomerScreen"); }
        }

        public static string DesignModeNamesWindowSignInLocks
        {
            get { return Table.Get("DesignModeNamesWindowSignInLocks"); }
        }

        public static string DesignModeNamesWindowMoneySteps
        {
            get { return Table.Get("DesignModeNamesWindowMoneySteps"); }
        }

        public static string DesignModeNamesWindowOwnSettingsWindows
        {
            get { return Table.Get("DesignModeNamesWindowOwnSettingsWindows"); }
        }

        /// <summary>
        /// The zone-name keys start here. Like the window names above, they take no arguments. A
        /// key that is misspelled or absent from the catalogue is handled however Table.Get treats
        /// unknown keys; this class does nothing extra for that case.
        /// </summary>
        public static string DesignModeNamesZoneNameMenuBar
        {
            get { return Table.Get("DesignModeNamesZoneNameMenuBar"); }
        }

        public static string DesignModeNamesZoneNameMenuMore
        {
            get { return Table.Get("DesignModeNamesZoneNameMenuMore"); }
        }

        public static string DesignModeNamesZoneNameMenuBlocks
        {
            get { return Table.Get("DesignModeNamesZoneNameMenuBlocks"); }
        }

        public static string DesignModeNamesZoneNameTicketHeader
        {
            get { return Table.Get("DesignModeNamesZoneNameTicketHeader"); }
        }

        public static string DesignModeNamesZoneNameTicketBar
        {
            get { return Table.Get("DesignModeNamesZoneNameTicketBar"); }
        }

        public static string DesignModeNamesZoneNameTicketMore
        {
            get { return Table.Get("DesignModeNamesZoneNameTicketMore"); }
        }

        public static string DesignModeNamesZoneNameTicketBlocks
        {
            get { return Table.Get("DesignModeNamesZoneNameTicketBlocks"); }
        }

        public static string DesignModeNamesZoneNamePayment
        {
            get { return Table.Get("DesignModeNamesZoneNamePayment"); }
        }

        public static string DesignModeNamesZoneNameFunctionPad
        {
            get { return Table.Get("DesignModeNamesZoneNameFunctionPad"); }
        }

        public static string DesignModeNamesZoneNamePayMethods
        {
            get { return Table.Get("DesignModeNamesZoneNamePayMethods"); }
        }

        public static string DesignModeNamesZoneNamePayDone
        {
            get { return Table.Get("DesignModeNamesZoneNamePayDone"); }
        }

        public static string DesignModeNamesZoneNameOpenBillsTools
        {
            get { return Table.Get("DesignModeNamesZoneNameOpenBillsTools"); }
        }

        public static string DesignModeNamesZoneNameReceiptsFilters
        {
            get { return Table.Get("DesignModeNamesZoneNameReceiptsFilters"); }
        }

        public static string DesignModeNamesZoneNameReceiptRow
        {
            get { return Table.Get("DesignModeNamesZoneNameReceiptRow"); }
        }

        public static string DesignModeNamesZoneNameShiftActions
        {
            get { return Table.Get("DesignModeNamesZoneNameShiftActions"); }
        }

        public static string DesignModeNamesZoneNameDaySummaryBlocks
        {
            get { return Table.Get("DesignModeNamesZoneNameDaySummaryBlocks"); }
        }

        public static string DesignModeNamesZoneNameShiftTasks
        {
            get { return Table.Get("DesignModeNamesZoneNameShiftTasks"); }
        }

        public static string DesignModeNamesZoneNameHallTabs
        {
            get { return Table.Get("DesignModeNamesZoneNameHallTabs"); }
        }

        public static string DesignModeNamesZoneNameHallTableActions
        {
            get { return Table.Get("DesignModeNamesZoneNameHallTableActions"); }
        }

        public static string DesignModeNamesZoneNameHallReservationActions
        {
            get { return Table.Get("DesignModeNamesZoneNameHallReservationActions"); }
        }

        public static string DesignModeNamesZoneNameHallCallActions
        {
            get { return Table.Get("DesignModeNamesZoneNameHallCallActions"); }
        }

        public static string DesignModeNamesZoneNameOnlineTools
        {
            get { return Table.Get("DesignModeNamesZoneNameOnlineTools"); }
        }

        public static string DesignModeNamesZoneNameOnlineRow
        {
            get { return Table.Get("DesignModeNamesZoneNameOnlineRow"); }
        }

        public static string DesignModeNamesZoneNameDeliveryTicket
        {
            get { return Table.Get("DesignModeNamesZoneNameDeliveryTicket"); }
        }

        public static string DesignModeNamesZoneNameDeviceMenuOperations
        {
            get { return Table.Get("DesignModeNamesZoneNameDeviceMenuOperations"); }
        }

        public static string DesignModeNamesZoneNameDeviceMenuMore
        {
            get { return Table.Get("DesignModeNamesZoneNameDeviceMenuMore"); }
        }

        public static string DesignModeNamesZoneNameDeviceMenuSettings
        {
            get { return Table.Get("DesignModeNamesZoneNameDeviceMenuSettings"); }
        }

        public static string DesignModeNamesZoneNameDeviceMenuRequired
        {
            get { return Table.Get("DesignModeNamesZoneNameDeviceMenuRequired"); }
        }

        /// <summary>
        /// The list-name keys form their own small group between the zone names and the view kinds.
        /// They too are plain lookups with no placeholders.
        /// </summary>
        public static string DesignModeNamesListNameTicketLines
        {
            get { return Table.Get("DesignModeNamesListNameTicketLines"); }
        }

        public static string DesignModeNamesListNameOpenBills
        {
            get { return Table.Get("DesignModeNamesListNameOpenBills"); }
        }

        public static string DesignModeNamesListNameReceipts
        {
            get { return Table.Get("DesignModeNamesListNameReceipts"); }
        }

        public static string DesignModeNamesListNameTables
        {
            get { return Table.Get("DesignModeNamesListNameTables"); }
        }

        public static string DesignModeNamesListNameOnlineOrders
        {
            get { return Table.Get("DesignModeNamesListNameOnlineOrders"); }
        }

        /// <summary>
        /// These four view-kind labels are separate keys. No member here maps a view kind value to
        /// its label, so any such mapping is left to the calling code.
        /// </summary>
        public static string DesignModeNamesViewKindList
        {
            get { return Table.Get("DesignModeNamesViewKindList"); }
        }

        public static string DesignModeNamesViewKindTiles
        {
            get { return Table.Get("DesignModeNamesViewKindTiles"); }
        }

        public static string DesignModeNamesViewKindTable
        {
            get { return Table.Get("DesignModeNamesViewKindTable"); }
        }

        public static string DesignModeNamesViewKindPlan
        {
            get { return Table.Get("DesignModeNamesViewKindPlan"); }
        }

        /// <summary>
        /// The three density labels follow the same one-key-per-property shape. Their order in this
        /// class carries no meaning for Table.
        /// </summary>
        public static string DesignModeNamesDensityCompact
        {
            get { return Table.Get("DesignModeNamesDensityCompact"); }
        }

        public static string DesignModeNamesDensityNormal
        {
            get { return Table.Get("DesignModeNamesDensityNormal"); }
        }

        public static string DesignModeNamesDensityComfortable
        {
            get { return Table.Get("DesignModeNamesDensityComfortable"); }
        }

        /// <summary>
        /// The flag labels for missing references start here. Each kind of missing reference has
        /// its own key rather than one message with a placeholder.
        /// </summary>
        public static string DesignModeNamesFlagRefMissingDish
        {
            get { return Table.Get("DesignModeNamesFlagRefMissingDish"); }
        }

        public static string DesignModeNamesFlagRefMissingCategory
        {
            get { return Table.Get("DesignModeNamesFlagRefMissingCategory"); }
        }

        public static string DesignModeNamesFlagRefMissingQuickSet
        {
            get { return Table.Get("DesignModeNamesFlagRefMissingQuickSet"); }
        }

        public static string DesignModeNamesFlagRefMissingLink
        {
            get { return Table.Get("DesignModeNamesFlagRefMissingLink"); }
        }

        /// <summary>
        /// The refusal messages start here. Most are fixed texts, but three of them below are
        /// methods because their text needs a value from the caller.
        /// </summary>
        public static string DesignModeNamesRefuseUnknownElement
        {
            get { return Table.Get("DesignModeNamesRefuseUnknownElement"); }
        }

        /// <summary>
        /// This is a method rather than a property because its text takes a value. The argument is
        /// passed as the pair ("name", name). For example,
        /// DesignModeNamesRefuseZoneNotAllowed(zone) hands Table.Format the key and one pair whose
        /// value is zone. The parameter is typed object, so any value, null included, reaches
        /// Table.Format as given, and turning it into text is left to Table.Format.
        /// </summary>
        public static string DesignModeNamesRefuseZoneNotAllowed(object name)
        {
            // The first element of the tuple is a string literal, so renaming the C# parameter
            // does not rename the placeholder that Table.Format receives.
            return Table.Format("DesignModeNamesRefuseZoneNotAllowed", ("name", name));
        }

        public static string DesignModeNamesRefuseAlreadyPlaced
        {
            get { return Table.Get("DesignModeNamesRefuseAlreadyPlaced"); }
        }

        /// <summary>
        /// This has the same shape as the zone refusal, with a single pair. Here the placeholder is
        /// named reason, so a call with some value r passes ("reason", r) alongside the key.
        /// </summary>
        public static string DesignModeNamesRefuseRequired(object reason)
        {
            return Table.Format("DesignModeNamesRefuseRequired", ("reason", reason));
        }

        public static string DesignModeNamesRefuseFixedOrder
        {
            get { return Table.Get("DesignModeNamesRefuseFixedOrder"); }
        }

        /// <summary>
        /// The one argument travels under the placeholder name where. This is the last refusal
        /// method; the refusals after it are plain properties again.
        /// </summary>
        public static string DesignModeNamesRefusePinned(object where)
        {
            return Table.Format("DesignModeNamesRefusePinned", ("where", where));
        }

        public static string DesignModeNamesRefuseNotResizable
        {
            get { return Table.Get("DesignModeNamesRefuseNotResizable"); }
        }

        public static string DesignModeNamesRefuseMoney
        {
            get { return Table.Get("DesignModeNamesRefuseMoney"); }
        }

        public static string DesignModeNamesRefuseOnPad
        {
            get { return Table.Get("DesignModeNamesRefuseOnPad"); }
        }

        public static string DesignModeNamesRefuseNotOnPad
        {
            get { return Table.Get("DesignModeNamesRefuseNotOnPad"); }
        }

        public static string DesignModeNamesRefuseIcon
        {
            get { return Table.Get("DesignModeNamesRefuseIcon"); }
        }

        public static string DesignModeNamesRefuseLabel
        {
            get { return Table.Get("DesignModeNamesRefuseLabel"); }
        }

        public static string DesignModeNamesRefuseList
        {
            get { return Table.Get("DesignModeNamesRefuseList"); }
        }

        public static string DesignModeNamesRefuseCatalog
        {
            get { return Table.Get("DesignModeNamesRefuseCatalog"); }
        }

        public static string DesignModeNamesRefuseGeometry
        {
            get { return Table.Get("DesignModeNamesRefuseGeometry"); }
        }

        public static string DesignModeNamesRefuseButtonKind
        {
            get { return Table.Get("DesignModeNamesRefuseButtonKind"); }
        }

        public static string DesignModeNamesRefuseRef
        {
            get { return Table.Get("DesignModeNamesRefuseRef"); }
        }

        public static string DesignModeNamesRefuseLimit
        {
            get { return Table.Get("DesignModeNamesRefuseLimit"); }
        }

        public static string DesignModeNamesRefuseNotSupported
        {
            get { return Table.Get("DesignModeNamesRefuseNotSupported"); }
        }

        /// <summary>
        /// This takes two values, sent to Table.Format in a single call. For example,
        /// IdentifyIdentifyA11y(3, label) passes the key, then ("n", 3), then ("name", label), and
        /// both arguments stay untyped objects.
        /// </summary>
        public static string IdentifyIdentifyA11y(object n, object name)
        {
            return Table.Format("IdentifyIdentifyA11y", ("n", n), ("name", name));
        }

        public static string IdentifyIdentifyHint
        {
            get { return Table.Get("IdentifyIdentifyHint"); }
        }

        /// <summary>
        /// These About-dialog labels are fixed lookups. IdentifyAboutCode and
        /// IdentifyAboutCodeDevice read two different keys, so each can be changed in the catalogue
        /// without affecting the other.
        /// </summary>
        public static string IdentifyAboutMenu
        {
            get { return Table.Get("IdentifyAboutMenu"); }
        }

        public static string IdentifyAboutTitle
        {
            get { return Table.Get("IdentifyAboutTitle"); }
        }

        public static string IdentifyAboutName
        {
            get { return Table.Get("IdentifyAboutName"); }
        }

        public static string IdentifyAboutLocation
        {
            get { return Table.Get("IdentifyAboutLocation"); }
        }

        public static string IdentifyAboutType
        {
            get { return Table.Get("IdentifyAboutType"); }
        }

        public static string IdentifyAboutCode
        {
            get { return Table.Get("IdentifyAboutCode"); }
        }

        public static string IdentifyAboutCodeDevice
        {
            get { return Table.Get("IdentifyAboutCodeDevice"); }
        }

        public static string IdentifyAboutCodeHint
        {
            get { return Table.Get("IdentifyAboutCodeHint"); }
        }

        public static string IdentifyAboutOffline
        {
            get { return Table.Get("IdentifyAboutOffline"); }
        }

        public static string IdentifyAboutFullscreen
        {
            get { return Table.Get("IdentifyAboutFullscreen"); }
        }

        public static string IdentifyClose
        {
            get { return Table.Get("IdentifyClose"); }
        }

        /// <summary>
        /// The paper-ticket texts for the kitchen start here. Nearly all are plain labels; the
        /// exceptions are the course and item-total methods, which carry a count.
        /// </summary>
        public static string KitchenPaperTicketTitle
        {
            get { return Table.Get("KitchenPaperTicketTitle"); }
        }

        public static string KitchenPaperTicketAddition
        {
            get { return Table.Get("KitchenPaperTicketAddition"); }
        }

        public static string KitchenPaperTicketVoid
        {
            get { return Table.Get("KitchenPaperTicketVoid"); }
        }

        public static string KitchenPaperTicketReprint
        {
            get { return Table.Get("KitchenPaperTicketReprint"); }
        }

        public static string KitchenPaperTicketPrep
        {
            get { return Table.Get("KitchenPaperTicketPrep"); }
        }

        public static string KitchenPaperTicketRush
        {
            get { return Table.Get("KitchenPaperTicketRush"); }
        }

        /// <summary>
        /// The course value goes to Table.Format under the placeholder n. For instance,
        /// KitchenPaperTicketFireCourse(2) sends the key with ("n", 2), and how the number is
        /// rendered is up to Table.Format.
        /// </summary>
        public static string KitchenPaperTicketFireCourse(object n)
        {
            return Table.Format("KitchenPaperTicketFireCourse", ("n", n));
        }

        public static string KitchenPaperTicketOrder
        {
            get { return Table.Get("KitchenPaperTicketOrder"); }
        }

        public static string KitchenPaperTicketServiceCopy
        {
            get { return Table.Get("KitchenPaperTicketServiceCopy"); }
        }

        public static string KitchenPaperTicketKitchen
        {
            get { return Table.Get("KitchenPaperTicketKitchen"); }
        }

        public static string KitchenPaperTicketTable
        {
            get { return Table.Get("KitchenPaperTicketTable"); }
        }

        public static string KitchenPaperTicketWaiter
        {
            get { return Table.Get("KitchenPaperTicketWaiter"); }
        }

        public static string KitchenPaperTicketGuest
        {
            get { return Table.Get("KitchenPaperTicketGuest"); }
        }

        public static string KitchenPaperTicketCourse
        {
            get { return Table.Get("KitchenPaperTicketCourse"); }
        }

        public static string KitchenPaperTicketAllergens
        {
            get { return Table.Get("KitchenPaperTicketAllergens"); }
        }

        public static string KitchenPaperTicketDiet
        {
            get { return Table.Get("KitchenPaperTicketDiet"); }
        }

        public static string KitchenPaperTicketOrderNote
        {
            get { return Table.Get("KitchenPaperTicketOrderNote"); }
        }

        /// <summary>
        /// The item count is sent as ("n", n), the same placeholder name the course method uses. A
        /// call with 7 passes ("n", 7).
        /// </summary>
        public static string KitchenPaperTicketItemsTotal(object n)
        {
            return Table.Format("KitchenPaperTicketItemsTotal", ("n", n));
        }

        public static string KitchenPaperTicketAlsoInOrder
        {
            get { return Table.Get("KitchenPaperTicketAlsoInOrder"); }
        }

        public static string KitchenPaperTicketGuestAllergy
        {
            get { return Table.Get("KitchenPaperTicketGuestAllergy"); }
        }

        public static string KitchenPaperTicketAllergyContains
        {
            get { return Table.Get("KitchenPaperTicketAllergyContains"); }
        }

        /// <summary>
        /// The label texts that follow are separate keys from the ticket texts above, even where
        /// the wording may overlap. An allergy label and a ticket allergy line are therefore looked
        /// up independently.
        /// </summary>
        public static string KitchenPaperLabelAllergy
        {
            get { return Table.Get("KitchenPaperLabelAllergy"); }
        }

        public static string KitchenPaperLabelGuest
        {
            get { return Table.Get("KitchenPaperLabelGuest"); }
        }

        /// <summary>
        /// This passes a position and a total as two pairs. KitchenPaperLabelItemOf(2, 5) sends
        /// ("i", 2) and ("n", 5). The method does not check that i lies between 1 and n, so any
        /// pair of values is forwarded as given.
        /// </summary>
        public static string KitchenPaperLabelItemOf(object i, object n)
        {
            return Table.Format("KitchenPaperLabelItemOf", ("i", i), ("n", n));
        }

        /// <summary>
        /// This mirrors KitchenPaperLabelItemOf with the same placeholder names i and n but a
        /// different key. KitchenPaperLabelBagOf(1, 3) sends ("i", 1) and ("n", 3).
        /// </summary>
        public static string KitchenPaperLabelBagOf(object i, object n)
        {
            return Table.Format("KitchenPaperLabelBagOf", ("i", i), ("n", n));
        }

        public static string KitchenPaperLabelContents
        {
            get { return Table.Get("KitchenPaperLabelContents"); }
        }

        /// <summary>
        /// The pre-order texts start here, mixing fixed labels with messages that carry a guest
        /// name, a time or a count.
        /// </summary>
        public static string PreorderRsvButton
        {
            get { return Table.Get("PreorderRsvButton"); }
        }

        /// <summary>
        /// This takes a name and a time. PreorderBannerNoTime below reads a different key and takes
        /// only name, so which banner text appears depends on which of the two members is called.
        /// </summary>
        public static string PreorderBanner(object name, object time)
        {
            return Table.Format("PreorderBanner", ("name", name), ("time", time));
        }

        /// <summary>
        /// There is a single pair, ("name", name). Because it is its own key, this text can be
        /// worded independently of the timed banner.
        /// </summary>
        public static string PreorderBannerNoTime(object name)
        {
            return Table.Format("PreorderBannerNoTime", ("name", name));
        }

        public static string PreorderRelease
        {
            get { return Table.Get("PreorderRelease"); }
        }

        public static string PreorderSave
        {
            get { return Table.Get("PreorderSave"); }
        }

        public static string PreorderSaved
        {
            get { return Table.Get("PreorderSaved"); }
        }

        /// <summary>
        /// The released count is sent as ("n", n). For example, PreorderReleased(4) passes ("n",
        /// 4), while the case with nothing to release has its own fixed key,
        /// PreorderNothingToRelease.
        /// </summary>
        public static string PreorderReleased(object n)
        {
            return Table.Format("PreorderReleased", ("n", n));
        }

        /// <summary>
        /// This forwards the name under the placeholder name, using a key separate from
        /// PreorderReleased. A release on arrival and a release by count therefore show different
        /// texts.
        /// </summary>
        public static string PreorderReleasedOnArrival(object name)
        {
            return Table.Format("PreorderReleasedOnArrival", ("name", name));
        }

        public static string PreorderNothingToRelease
        {
            get { return Table.Get("PreorderNothingToRelease"); }
        }

        public static string PreorderReleaseFailed
        {
            get { return Table.Get("PreorderReleaseFailed"); }
        }

        public static string PreorderAlreadyPaid
        {
            get { return Table.Get("PreorderAlreadyPaid"); }
        }

        public static string PreorderOpenFailed
        {
            get { return Table.Get("PreorderOpenFailed"); }
        }

        /// <summary>
        /// The loyalty-claim dialog texts start here: buttons, labels, result messages and a run of
        /// error texts.
        /// </summary>
        public static string LoyaltyClaimButton
        {
            get { return Table.Get("LoyaltyClaimButton"); }
        }

        public static string LoyaltyClaimTitle
        {
            get { return Table.Get("LoyaltyClaimTitle"); }
        }

        /// <summary>
        /// The receipt value passes as ("n", n). LoyaltyClaimReceiptLine(128) sends ("n", 128) with
        /// the key.
        /// </summary>
        public static string LoyaltyClaimReceiptLine(object n)
        {
            return Table.Format("LoyaltyClaimReceiptLine", ("n", n));
        }

        public static string LoyaltyClaimPhoneLabel
        {
            get { return Table.Get("LoyaltyClaimPhoneLabel"); }
        }

        public static string LoyaltyClaimPhoneFormat
        {
            get { return Table.Get("LoyaltyClaimPhoneFormat"); }
        }

        public static string LoyaltyClaimHint
        {
            get { return Table.Get("LoyaltyClaimHint"); }
        }

        public static string LoyaltyClaimSubmit
        {
            get { return Table.Get("LoyaltyClaimSubmit"); }
        }

        public static string LoyaltyClaimCancel
        {
            get { return Table.Get("LoyaltyClaimCancel"); }
        }

        public static string LoyaltyClaimClose
        {
            get { return Table.Get("LoyaltyClaimClose"); }
        }

        public static string LoyaltyClaimDoneTitle
        {
            get { return Table.Get("LoyaltyClaimDoneTitle"); }
        }

        /// <summary>
        /// This and the two methods after it read three separate keys with three different
        /// placeholder names: what, stamps and points. A caller picks one member, and each call
        /// makes one Table.Format call with one pair.
        /// </summary>
        public static string LoyaltyClaimEarned(object what)
        {
            return Table.Format("LoyaltyClaimEarned", ("what", what));
        }

        /// <summary>
        /// The stamp count goes under the placeholder stamps, not n. LoyaltyClaimEarnedStamps(3)
        /// passes ("stamps", 3).
        /// </summary>
        public static string LoyaltyClaimEarnedStamps(object stamps)
        {
            return Table.Format("LoyaltyClaimEarnedStamps", ("stamps", stamps));
        }

        /// <summary>
        /// The point count goes under the placeholder points. LoyaltyClaimEarnedPoints(50) passes
        /// ("points", 50).
        /// </summary>
        public static string LoyaltyClaimEarnedPoints(object points)
        {
            return Table.Format("LoyaltyClaimEarnedPoints", ("points", points));
        }

        public static string LoyaltyClaimPending
        {
            get { return Table.Get("LoyaltyClaimPending"); }
        }

        public static string LoyaltyClaimQrCaption
        {
            get { return Table.Get("LoyaltyClaimQrCaption"); }
        }

        /// <summary>
        /// The claim error texts start here. Each error condition has its own key, and only the age
        /// error below takes a value.
        /// </summary>
        public static string LoyaltyClaimErrAlreadyClaimed
        {
            get { return Table.Get("LoyaltyClaimErrAlreadyClaimed"); }
        }

        public static string LoyaltyClaimErrGuestBound
        {
            get { return Table.Get("LoyaltyClaimErrGuestBound"); }
        }

        /// <summary>
        /// The day count is sent as ("days", days). LoyaltyClaimErrTooOld(30) passes ("days", 30),
        /// and the limit itself comes from the caller, not from this class.
        /// </summary>
        public static string LoyaltyClaimErrTooOld(object days)
        {
            return Table.Format("LoyaltyClaimErrTooOld", ("days", days));
        }

        public static string LoyaltyClaimErrProgramOff
        {
            get { return Table.Get("LoyaltyClaimErrProgramOff"); }
        }

        public static string LoyaltyClaimErrClaimOff
        {
            get { return Table.Get("LoyaltyClaimErrClaimOff"); }
        }

        public static string LoyaltyClaimErrNotRealized
        {
            get { return Table.Get("LoyaltyClaimErrNotRealized"); }
        }

        public static string LoyaltyClaimErrReversed
        {
            get { return Table.Get("LoyaltyClaimErrReversed"); }
        }

        public static string LoyaltyClaimErrAggregator
        {
            get { return Table.Get("LoyaltyClaimErrAggregator"); }
        }

        public static string LoyaltyClaimErrNoItems
        {
            get { return Table.Get("LoyaltyClaimErrNoItems"); }
        }

        public static string LoyaltyClaimErrNotFound
        {
            get { return Table.Get("LoyaltyClaimErrNotFound"); }
        }

        public static string LoyaltyClaimErrPhoneRequired
        {
            get { return Table.Get("LoyaltyClaimErrPhoneRequired"); }
        }

        public static string LoyaltyClaimErrForbidden
        {
            get { return Table.Get("LoyaltyClaimErrForbidden"); }
        }

        public static string LoyaltyClaimErrFailed
        {
            get { return Table.Get("LoyaltyClaimErrFailed"); }
        }

        /// <summary>
        /// The autonomy texts start here and run to the end of the class: setup, readiness, errors,
        /// the picker and the PIN unlock screens.
        /// </summary>
        public static string AutonomyMenuEntry
        {
            get { return Table.Get("AutonomyMenuEntry"); }
        }

        public static string AutonomySetupTitle
        {
            get { return Table.Get("AutonomySetupTitle"); }
        }

        public static string AutonomySetupHint
        {
            get { return Table.Get("AutonomySetupHint"); }
        }

        /// <summary>
        /// The location name goes in as ("name", name). AutonomyNoLocation below is a separate
        /// fixed key, so the no-location case does not go through this method with an empty value.
        /// </summary>
        public static string AutonomyLocation(object name)
        {
            return Table.Format("AutonomyLocation", ("name", name));
        }

        public static string AutonomyNoLocation
        {
            get { return Table.Get("AutonomyNoLocation"); }
        }

        public static string AutonomyRegister
        {
            get { return Table.Get("AutonomyRegister"); }
        }

        public static string AutonomyRegisterAgain
        {
            get { return Table.Get("AutonomyRegisterAgain"); }
        }

        public static string AutonomyDelegationKey
        {
            get { return Table.Get("AutonomyDelegationKey"); }
        }

        public static string AutonomyRefreshBundle
        {
            get { return Table.Get("AutonomyRefreshBundle"); }
        }

        public static string AutonomyRegistered
        {
            get { return Table.Get("AutonomyRegistered"); }
        }

        public static string AutonomyDelegationDone
        {
            get { return Table.Get("AutonomyDelegationDone"); }
        }

        /// <summary>
        /// The bundle count passes as ("n", n). AutonomyBundleUnchanged is a distinct fixed key, so
        /// the unchanged case has its own text rather than a count.
        /// </summary>
        public static string AutonomyBundleDone(object n)
        {
            return Table.Format("AutonomyBundleDone", ("n", n));
        }

        public static string AutonomyBundleUnchanged
        {
            get { return Table.Get("AutonomyBundleUnchanged"); }
        }

        public static string AutonomyClose
        {
            get { return Table.Get("AutonomyClose"); }
        }

        public static string AutonomyReadinessTitle
        {
            get { return Table.Get("AutonomyReadinessTitle"); }
        }

        /// <summary>
        /// The level value travels under the placeholder level. The four level labels that follow
        /// are plain properties; nothing here joins them to this method, so whatever fills the
        /// level placeholder is chosen by the caller.
        /// </summary>
        public static string AutonomyKeyLevel(object level)
        {
            return Table.Format("AutonomyKeyLevel", ("level", level));
        }

        public static string AutonomyLevelStrongbox
        {
            get { return Table.Get("AutonomyLevelStrongbox"); }
        }

        public static string AutonomyLevelTee
        {
            get { return Table.Get("AutonomyLevelTee"); }
        }

        public static string AutonomyLevelSoftware
        {
            get { return Table.Get("AutonomyLevelSoftware"); }
        }

        public static string AutonomyLevelUnknown
        {
            get { return Table.Get("AutonomyLevelUnknown"); }
        }

        public static string AutonomyKeyMissing
        {
            get { return Table.Get("AutonomyKeyMissing"); }
        }

        public static string AutonomyKeyLost
        {
            get { return Table.Get("AutonomyKeyLost"); }
        }

        public static string AutonomyProvisionedYes
        {
            get { return Table.Get("AutonomyProvisionedYes"); }
        }

        public static string AutonomyProvisionedNo
        {
            get { return Table.Get("AutonomyProvisionedNo"); }
        }

        public static string AutonomyBundleNone
        {
            get { return Table.Get("AutonomyBundleNone"); }
        }

        /// <summary>
        /// This sends two pairs, ("n", n) and ("date", date). The date is an untyped object, so its
        /// text form is decided by Table.Format rather than by any format string here.
        /// </summary>
        public static string AutonomyBundleUntil(object n, object date)
        {
            return Table.Format("AutonomyBundleUntil", ("n", n), ("date", date));
        }

        /// <summary>
        /// This takes only the date, as ("date", date), under a key separate from
        /// AutonomyBundleUntil. The expired case and the valid case are two different texts.
        /// </summary>
        public static string AutonomyBundleExpired(object date)
        {
            return Table.Format("AutonomyBundleExpired", ("date", date));
        }

        /// <summary>
        /// This method and the next three each take one count under the placeholder n but read four
        /// different keys. AutonomyAutonomyDays(14) and AutonomyStorageDays(14) send the same pair
        /// ("n", 14) to different texts.
        /// </summary>
        public static string AutonomyAutonomyDays(object n)
        {
            return Table.Format("AutonomyAutonomyDays", ("n", n));
        }

        public static string AutonomyAutonomyLeft(object n)
        {
            return Table.Format("AutonomyAutonomyLeft", ("n", n));
        }

        public static string AutonomyStorageDays(object n)
        {
            return Table.Format("AutonomyStorageDays", ("n", n));
        }

        public static string AutonomyPeopleCount(object n)
        {
            return Table.Format("AutonomyPeopleCount", ("n", n));
        }

        /// <summary>
        /// The names argument is passed as a single object under the placeholder names. Joining
        /// several names into one value, if needed, happens before this call.
        /// </summary>
        public static string AutonomyNeedsPin(object names)
        {
            return Table.Format("AutonomyNeedsPin", ("names", names));
        }

        public static string AutonomyAllPinsReady
        {
            get { return Table.Get("AutonomyAllPinsReady"); }
        }

        /// <summary>
        /// This has the same single names pair as AutonomyNeedsPin but a different key.
        /// AutonomyDelegationMissing below is a third key with that same shape.
        /// </summary>
        public static string AutonomyCanDelegate(object names)
        {
            return Table.Format("AutonomyCanDelegate", ("names", names));
        }

        public static string AutonomyDelegationMissing(object names)
        {
            return Table.Format("AutonomyDelegationMissing", ("names", names));
        }

        /// <summary>
        /// The reason travels as ("reason", reason). The trusted-clock case has no matching
        /// property in this class.
        /// </summary>
        public static string AutonomyClockDistrust(object reason)
        {
            return Table.Format("AutonomyClockDistrust", ("reason", reason));
        }

        public static string AutonomyDeviceRevoked
        {
            get { return Table.Get("AutonomyDeviceRevoked"); }
        }

        /// <summary>
        /// The autonomy error texts start here. Most are fixed; the bundle and generic errors below
        /// carry a code.
        /// </summary>
        public static string AutonomyErrAutonomyDisabled
        {
            get { return Table.Get("AutonomyErrAutonomyDisabled"); }
        }

        public static string AutonomyErrProvisionRequired
        {
            get { return Table.Get("AutonomyErrProvisionRequired"); }
        }

        public static string AutonomyErrDelegationRight
        {
            get { return Table.Get("AutonomyErrDelegationRight"); }
        }

        public static string AutonomyErrUnavailable
        {
            get { return Table.Get("AutonomyErrUnavailable"); }
        }

        public static string AutonomyErrNotSignedIn
        {
            get { return Table.Get("AutonomyErrNotSignedIn"); }
        }

        public static string AutonomyErrNetwork
        {
            get { return Table.Get("AutonomyErrNetwork"); }
        }

        public static string AutonomyErrChallenge
        {
            get { return Table.Get("AutonomyErrChallenge"); }
        }

        public static string AutonomyErrKeyInUse
        {
            get { return Table.Get("AutonomyErrKeyInUse"); }
        }

        public static string AutonomyErrNotProvisioned
        {
            get { return Table.Get("AutonomyErrNotProvisioned"); }
        }

        public static string AutonomyErrRetired
        {
            get { return Table.Get("AutonomyErrRetired"); }
        }

        /// <summary>
        /// The code is passed as ("code", code). AutonomyErrGeneric below uses the same placeholder
        /// name with a different key, so a bundle error and a generic error with the same code show
        /// different texts.
        /// </summary>
        public static string AutonomyErrBundle(object code)
        {
            return Table.Format("AutonomyErrBundle", ("code", code));
        }

        /// <summary>
        /// This makes one Table.Format call with ("code", code). Whatever code value the caller
        /// supplies, it is forwarded untouched.
        /// </summary>
        public static string AutonomyErrGeneric(object code)
        {
            return Table.Format("AutonomyErrGeneric", ("code", code));
        }

        /// <summary>
        /// The picker and unlock-screen texts start here. AutonomyPickEmpty is the fixed text used
        /// when there is nothing to pick.
        /// </summary>
        public static string AutonomyPickTitle
        {
            get { return Table.Get("AutonomyPickTitle"); }
        }

        public static string AutonomyPickHint
        {
            get { return Table.Get("AutonomyPickHint"); }
        }

        public static string AutonomyPickEmpty
        {
            get { return Table.Get("AutonomyPickEmpty"); }
        }

        public static string AutonomyLocalBadge
        {
            get { return Table.Get("AutonomyLocalBadge"); }
        }

        public static string AutonomyNoPinBadge
        {
            get { return Table.Get("AutonomyNoPinBadge"); }
        }

        /// <summary>
        /// The person's name goes under the placeholder name. AutonomyPinFor(person) sends ("name",
        /// person) with the key.
        /// </summary>
        public static string AutonomyPinFor(object name)
        {
            return Table.Format("AutonomyPinFor", ("name", name));
        }

        public static string AutonomyBack
        {
            get { return Table.Get("AutonomyBack"); }
        }

        public static string AutonomyUnlock
        {
            get { return Table.Get("AutonomyUnlock"); }
        }

        public static string AutonomyCancel
        {
            get { return Table.Get("AutonomyCancel"); }
        }

        public static string AutonomyWrongPin
        {
            get { return Table.Get("AutonomyWrongPin"); }
        }

        /// <summary>
        /// The remaining seconds are sent as ("n", n). AutonomyWaitSeconds(30) passes ("n", 30);
        /// this class does no counting down, so each new value needs a new call.
        /// </summary>
        public static string AutonomyWaitSeconds(object n)
        {
            return Table.Format("AutonomyWaitSeconds", ("n", n));
        }

        /// <summary>
        /// The lock end is sent as ("time", time), and its display form is left to Table.Format.
        /// This differs from AutonomyWaitSeconds, which takes a count under n.
        /// </summary>
        public static string AutonomyLockedUntil(object time)
        {
            return Table.Format("AutonomyLockedUntil", ("time", time));
        }

        /// <summary>
        /// The PIN refusal texts start here. Each refusal kind reads its own key, and only
        /// AutonomyRefusedOther carries a value.
        /// </summary>
        public static string AutonomyRefusedPinNotSet
        {
            get { return Table.Get("AutonomyRefusedPinNotSet"); }
        }

        public static string AutonomyRefusedRevoked
        {
            get { return Table.Get("AutonomyRefusedRevoked"); }
        }

        public static string AutonomyRefusedExpired
        {
            get { return Table.Get("AutonomyRefusedExpired"); }
        }

        public static string AutonomyRefusedNotYet
        {
            get { return Table.Get("AutonomyRefusedNotYet"); }
        }

        public static string AutonomyRefusedPinFormat
        {
            get { return Table.Get("AutonomyRefusedPinFormat"); }
        }

        /// <summary>
        /// This is the catch-all refusal and passes its code as ("code", code), the same
        /// placeholder name the autonomy error methods use.
        /// </summary>
        public static string AutonomyRefusedOther(object code)
        {
            return Table.Format("AutonomyRefusedOther", ("code", code));
        }

        /// <summary>
        /// The locked banner and its action label are two separate keys, so the banner text and its
        /// button text are looked up independently.
        /// </summary>
        public static string AutonomyLockedBanner
        {
            get { return Table.Get("AutonomyLockedBanner"); }
        }

        public static string AutonomyLockedBannerAction
        {
            get { return Table.Get("AutonomyLockedBannerAction"); }
        }
    }
}
