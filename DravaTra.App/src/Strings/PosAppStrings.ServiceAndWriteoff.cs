namespace DravaTra.App.Strings;

/// <summary>
/// Каталог строк приложения POS.
/// </summary>
public static partial class PosAppStrings
{
    /// <summary>Sheet edit: block shown when the human path cannot guarantee
    /// the change propagates (gm-5mt REQ-05 iter-4 - not-reached ≠ committed;
    /// better no price than a wrong one on the kiosk/tablet).</summary>
    public static string ServiceItemEditOffline
    {
        // Each accessor passes its own member name as the key, so renaming a property without
        // renaming its catalog entry, or the reverse, breaks the lookup. Nothing here caches the
        // result: every read calls Table.Get again.
        get
        {
            return Table.Get("ServiceItemEditOffline");
        }
    }

    /// <summary>Shown when the by-name lookup resolves nothing.</summary>
    public static string ServiceItemEditNotFound
    {
        get
        {
            return Table.Get("ServiceItemEditNotFound");
        }
    }

    /// <summary>PIN form title - carries the denied action's confirmable hint
    /// (gm-5mt REQ-04).</summary>
    public static string ServiceItemEditPinHint(object name)
    {
        // Every Format call sends each value with its placeholder name. The catalog text must
        // spell "name" exactly as written here. The argument is passed on as object, so any
        // formatting of it happens inside Table.Format, not in this class.
        return Table.Format("ServiceItemEditPinHint", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>Authorized but without the category-edit right.</summary>
    public static string ServiceItemEditPinNoRight
    {
        get
        {
            return Table.Get("ServiceItemEditPinNoRight");
        }
    }

    /// <summary>"Stop-list" - mark a dish out of stock. No dedicated sheet
    /// section (audit-2026-06-05) - an action in the existing one.</summary>
    public static string ServiceItemStop
    {
        get
        {
            // ServiceItemStop and ServiceItemStopToday read separate keys, so the action label and
            // its confirm prompt can be worded independently.
            return Table.Get("ServiceItemStop");
        }
    }

    /// <summary>Confirm prompt for the until-end-of-day stop.</summary>
    public static string ServiceItemStopToday
    {
        get
        {
            return Table.Get("ServiceItemStopToday");
        }
    }

    /// <summary>Available again. Unticking the checkbox on save has the same
    /// effect - a stale dish must not stay invisible.</summary>
    public static string ServiceItemUnstop
    {
        get
        {
            return Table.Get("ServiceItemUnstop");
        }
    }

    /// <summary>Confirmation after a committed stop.</summary>
    public static string ServiceItemStopSaved(object name)
    {
        // Stop and re-enable confirmations take the same single "name" value. A caller that swaps
        // the two still shows the right dish name but reports the wrong outcome, so the pairing is
        // checked by the method name only.
        return Table.Format("ServiceItemStopSaved", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>Confirmation after a committed re-enable.</summary>
    public static string ServiceItemUnstopSaved(object name)
    {
        return Table.Format("ServiceItemUnstopSaved", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>The stop call failed even after the human path.</summary>
    public static string ServiceItemStopFailed
    {
        get
        {
            // Distinct from ServiceItemEditOffline: that key covers a change that could not be
            // guaranteed to propagate, while this one covers a stop call that failed.
            return Table.Get("ServiceItemStopFailed");
        }
    }

    /// <summary>The item window cannot map the active period to a
    /// `MenuAvailability` tag.</summary>
    public static string ServiceItemStopUnsupported
    {
        get
        {
            // Takes no arguments, so the text cannot name the period that failed to map.
            return Table.Get("ServiceItemStopUnsupported");
        }
    }

    /// <summary>Menu period dialog title.</summary>
    public static string ServiceMenuPeriodTitle
    {
        get
        {
            return Table.Get("ServiceMenuPeriodTitle");
        }
    }

    /// <summary>
    /// Fixed text with no placeholders. The active period and the next switch time are inserted
    /// only through ServiceMenuPeriodActive and ServiceMenuPeriodStarts.
    /// </summary>
    public static string ServiceMenuPeriodHint
    {
        get
        {
            return Table.Get("ServiceMenuPeriodHint");
        }
    }

    /// <summary>The period on duty - next to the same button face.</summary>
    public static string ServiceMenuPeriodActive(object label, object time)
    {
        // Two named values, "label" and "time". Both names must appear in the catalog text as
        // spelled here, because each value is sent paired with its name rather than by position.
        return Table.Format("ServiceMenuPeriodActive", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("label", label), new System.ValueTuple<string, object>("time", time)});
    }

    /// <summary>Schedule override: back to the schedule. One tap, no timer of
    /// its own - the override dies at the next scheduled switch.</summary>
    public static string ServiceMenuPeriodRevert
    {
        get
        {
            return Table.Get("ServiceMenuPeriodRevert");
        }
    }

    /// <summary>Next switch of the schedule (the dialog is a peek by design -
    /// an override expires there).</summary>
    public static string ServiceMenuPeriodStarts(object time)
    {
        // Only "time" is sent, with no label, so the text cannot say which period begins at that
        // switch.
        return Table.Format("ServiceMenuPeriodStarts", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("time", time)});
    }

    /// <summary>No periods configured (nothing arrived yet - pull went, or the
    /// replica has no company).</summary>
    public static string ServiceMenuPeriodEmpty
    {
        get
        {
            return Table.Get("ServiceMenuPeriodEmpty");
        }
    }

    /// <summary>Block surfaced, not swallowed (AUDIT lesson 3).</summary>
    public static string ServiceMenuPeriodOffline
    {
        get
        {
            return Table.Get("ServiceMenuPeriodOffline");
        }
    }

    /// <summary>
    /// Offline, Failed and Stale are three separate keys. A caller must pick the one that matches
    /// the outcome, since no single text here covers all three.
    /// </summary>
    public static string ServiceMenuPeriodFailed
    {
        get
        {
            return Table.Get("ServiceMenuPeriodFailed");
        }
    }

    public static string ServiceMenuPeriodStale
    {
        get
        {
            return Table.Get("ServiceMenuPeriodStale");
        }
    }

    public static string ServiceMenuPeriodSaved(object label)
    {
        // The label is required here. Reverting to the schedule has no label to insert, which is
        // why ServiceMenuPeriodReverted is a separate fixed key instead of this one called with an
        // empty value.
        return Table.Format("ServiceMenuPeriodSaved", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("label", label)});
    }

    /// <summary>Feedback on reaching the schedule (tag <c>null</c>).</summary>
    public static string ServiceMenuPeriodReverted
    {
        get
        {
            return Table.Get("ServiceMenuPeriodReverted");
        }
    }

    /// <summary>
    /// Fixed text. Unlike ServiceItemEditPinHint, it does not take the name of the denied action.
    /// </summary>
    public static string ServiceMenuPeriodPinHint
    {
        get
        {
            return Table.Get("ServiceMenuPeriodPinHint");
        }
    }

    /// <summary>
    /// Fixed text with no time or label, so it states the off-schedule condition without naming
    /// which override is active.
    /// </summary>
    public static string ServiceMenuPeriodOffSchedule
    {
        get
        {
            return Table.Get("ServiceMenuPeriodOffSchedule");
        }
    }

    public static string ServiceScheduledDiscountLine(object label, object percent)
    {
        // The percent value is inserted as passed, with no scaling here. A caller passing 10 gets
        // "10" and a caller passing 0.1 gets "0.1". Any percent sign has to come from the catalog
        // text or the caller, not from both.
        return Table.Format("ServiceScheduledDiscountLine", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("label", label), new System.ValueTuple<string, object>("percent", percent)});
    }

    /// <summary>"Убрать скидку" - the removal action of the off-schedule line.</summary>
    public static string ServiceScheduledDiscountRemove
    {
        get
        {
            return Table.Get("ServiceScheduledDiscountRemove");
        }
    }

    public static string ServiceComboSuggestTitle(object name, object amount)
    {
        // "name" and "amount" are both inserted unchanged. The amount reaches the text exactly as
        // the caller formatted it.
        return Table.Format("ServiceComboSuggestTitle", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name), new System.ValueTuple<string, object>("amount", amount)});
    }

    /// <summary>Which set will apply (the concrete price is host's).</summary>
    public static string ServiceComboSuggestHint(object items)
    {
        // "items" is a single object. Joining several dish names into one string, if needed, has
        // to happen before this call, because nothing here does it.
        return Table.Format("ServiceComboSuggestHint", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("items", items)});
    }

    public static string ServiceComboSuggestApply
    {
        get
        {
            // Apply and Dismiss are separate keys, so the two suggestion buttons can be relabelled
            // independently.
            return Table.Get("ServiceComboSuggestApply");
        }
    }

    public static string ServiceComboSuggestDismiss
    {
        get
        {
            return Table.Get("ServiceComboSuggestDismiss");
        }
    }

    /// <summary>Default name of a check tab (<c>TabTitle.For</c>). Placeholder,
    /// NOT the label: the window renders in its own <c>TextSecondary</c>.</summary>
    public static string ServiceTabNamePlaceholder
    {
        get
        {
            // A tab name equal to this text is not a user-entered name, per the placeholder role
            // stated above. Comparing a stored title against it ties that logic to the current
            // catalog wording.
            return Table.Get("ServiceTabNamePlaceholder");
        }
    }

    /// <summary>One bill waiting past the normal window - named outright.</summary>
    public static string ServiceStaleOne(object bill, object h)
    {
        // ServiceStaleOne and ServiceStaleOldest take the same two names, "bill" and "h". A caller
        // can switch between them by the number of open bills without changing its arguments.
        return Table.Format("ServiceStaleOne", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("bill", bill), new System.ValueTuple<string, object>("h", h)});
    }

    public static string ServiceStaleMany(object n, object limit)
    {
        // For several bills over the window: carries a count "n" and "limit" instead of a bill.
        // The caller chooses between this and ServiceStaleOne, and this method does not check that
        // "n" is greater than one.
        return Table.Format("ServiceStaleMany", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n), new System.ValueTuple<string, object>("limit", limit)});
    }

    /// <summary>The longest wait of several open bills.</summary>
    public static string ServiceStaleOldest(object bill, object h)
    {
        return Table.Format("ServiceStaleOldest", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("bill", bill), new System.ValueTuple<string, object>("h", h)});
    }

    /// <summary>Guidance: who should look at the table - the cashier who opened it (the label names nobody).</summary>
    public static string ServiceStaleHint
    {
        get
        {
            // Fixed text. It names no cashier, so the person who opened the table is not
            // identified by this string.
            return Table.Get("ServiceStaleHint");
        }
    }

    /// <summary>The banner's pointer - opens the table screen by <c>BillId</c>.</summary>
    public static string ServiceStaleOpen
    {
        get
        {
            return Table.Get("ServiceStaleOpen");
        }
    }

    /// <summary>Hides the banner for this session only.</summary>
    public static string ServiceStaleHide
    {
        get
        {
            return Table.Get("ServiceStaleHide");
        }
    }

    /// <summary>Back-office button on the day page (gm-8gz). REMAPPED under
    /// REQ-08: the word "Employees" named the list this window USED to be - a
    /// button is a promise about what opens.</summary>
    public static string ServiceManageBtn
    {
        get
        {
            // The button label and the window title below read different keys. Changing one does
            // not change the other.
            return Table.Get("ServiceManageBtn");
        }
    }

    /// <summary>Window title - manager access (remapped per REQ-08; the header
    /// counted employees and admitted nobody).</summary>
    public static string ServiceManageTitle
    {
        get
        {
            return Table.Get("ServiceManageTitle");
        }
    }

    public static string ServiceManageAuthHint
    {
        // Auth hint, no-rights notice, confirm and done each read their own key. The PIN step and
        // its outcomes can therefore be worded without touching one another.
        get
        {
            return Table.Get("ServiceManageAuthHint");
        }
    }

    public static string ServiceManageAuthNoRights
    {
        get
        {
            return Table.Get("ServiceManageAuthNoRights");
        }
    }

    public static string ServiceManageConfirm
    {
        get
        {
            return Table.Get("ServiceManageConfirm");
        }
    }

    public static string ServiceManageDone
    {
        get
        {
            return Table.Get("ServiceManageDone");
        }
    }

    /// <summary>"Сотрудник: …" - whose PIN/badge is being changed.</summary>
    public static string ServiceManageEmployee
    {
        get
        {
            // Fixed prefix with no placeholder. The employee's name is not inserted by this
            // accessor.
            return Table.Get("ServiceManageEmployee");
        }
    }

    /// <summary>The cashier's slice came back empty - back-office reading
    /// access is one checkbox away, the kitchen sheet cannot help.</summary>
    public static string ServiceManageNoEmployees
    {
        get
        {
            // Distinct from a failed load: this key is for an empty result that did come back.
            return Table.Get("ServiceManageNoEmployees");
        }
    }

    public static string ServiceManageNewPin
    {
        // NewPin, SetPin and PinSaved are the field prompt, the action and the confirmation of one
        // flow, each on its own key.
        get
        {
            return Table.Get("ServiceManageNewPin");
        }
    }

    public static string ServiceManageSetPin
    {
        get
        {
            return Table.Get("ServiceManageSetPin");
        }
    }

    public static string ServiceManagePinSaved
    {
        get
        {
            return Table.Get("ServiceManagePinSaved");
        }
    }

    /// <summary>Section title.</summary>
    public static string ServiceManageBadgeTitle
    {
        get
        {
            return Table.Get("ServiceManageBadgeTitle");
        }
    }

    /// <summary>"Scan the badge or type the code" - both paths are real: the
    /// cameraless tablet is not second-class (REQ-03).</summary>
    public static string ServiceManageBadgePlaceholder
    {
        get
        {
            return Table.Get("ServiceManageBadgePlaceholder");
        }
    }

    /// <summary>The defining action: bind whatever value is in the field now.</summary>
    public static string ServiceManageBadgeSave
    {
        get
        {
            // Save binds the current field value. The placeholder key above is the only prompt for
            // both scanned and typed input.
            return Table.Get("ServiceManageBadgeSave");
        }
    }

    public static string ServiceManageBadgeClear
    {
        get
        {
            // Clear and Cleared are a verb and its confirmation. Showing Cleared after a failed
            // clear would misreport the binding.
            return Table.Get("ServiceManageBadgeClear");
        }
    }

    public static string ServiceManageBadgeSaved
    {
        get
        {
            return Table.Get("ServiceManageBadgeSaved");
        }
    }

    public static string ServiceManageBadgeCleared
    {
        get
        {
            return Table.Get("ServiceManageBadgeCleared");
        }
    }

    /// <summary>The PIN is worn by another sign-in of the same tenancy.</summary>
    public static string ServiceErrPinTaken
    {
        get
        {
            // Each decoded PIN or badge error maps to exactly one of these keys. ServiceErrGeneric
            // is the catch-all for anything not matched.
            return Table.Get("ServiceErrPinTaken");
        }
    }

    public static string ServiceErrPinInvalid
    {
        get
        {
            // PinInvalid and PinTaken are separate keys, so a malformed PIN and a PIN held by
            // another sign-in read differently.
            return Table.Get("ServiceErrPinInvalid");
        }
    }

    /// <summary>The employee or someone else already wears that badge code.</summary>
    public static string ServiceErrBadgeTaken
    {
        get
        {
            return Table.Get("ServiceErrBadgeTaken");
        }
    }

    public static string ServiceErrBadgeInvalid
    {
        get
        {
            // BadgeInvalid, BadgeTaken and BadgeUnavailable are three separate outcomes for one
            // badge action.
            return Table.Get("ServiceErrBadgeInvalid");
        }
    }

    /// <summary>The contour predates the badge feature (404/"Unknown command").</summary>
    public static string ServiceErrBadgeUnavailable
    {
        get
        {
            return Table.Get("ServiceErrBadgeUnavailable");
        }
    }

    public static string ServiceErrNoRights
    {
        get
        {
            // A missing right, ServiceErrNoRights, is kept apart from ServiceErrOutOfScope, the
            // target in another workspace, so the two refusals are not merged into one text.
            return Table.Get("ServiceErrNoRights");
        }
    }

    /// <summary>PIN 403/Forbidden: target in another workspace.</summary>
    public static string ServiceErrOutOfScope
    {
        get
        {
            return Table.Get("ServiceErrOutOfScope");
        }
    }

    /// <summary>Any other decoded error - identity is already proven, so
    /// "check the PIN" (AUTH-1) would be the wrong advice.</summary>
    public static string ServiceErrGeneric
    {
        get
        {
            return Table.Get("ServiceErrGeneric");
        }
    }

    public static string ServiceLastReceipt
    {
        get
        {
            // ServiceLastReceipt, ServiceLastReceiptNone and ServiceLastReceiptLoadFailed split
            // "found", "nothing there" and "could not load". An empty answer and a failed one must
            // not share the None text.
            return Table.Get("ServiceLastReceipt");
        }
    }

    public static string ServiceLastReceiptNone
    {
        get
        {
            return Table.Get("ServiceLastReceiptNone");
        }
    }

    /// <summary>REQ-04: a clean cashier relay failure (no network) —
    /// role-appropriate wording, never the raw exception text.</summary>
    public static string ServiceLastReceiptLoadFailed
    {
        get
        {
            return Table.Get("ServiceLastReceiptLoadFailed");
        }
    }

    /// <summary>The day screen's entry point to the audited
    /// duplicate/transcript flow.</summary>
    public static string ServiceReceiptCopy
    {
        get
        {
            return Table.Get("ServiceReceiptCopy");
        }
    }

    /// <summary>Receipt-copy overlay header.</summary>
    public static string ServiceCopyTitle
    {
        get
        {
            return Table.Get("ServiceCopyTitle");
        }
    }

    /// <summary>Option on the other allowed payment type.</summary>
    public static string ServiceCopyPayOther
    {
        get
        {
            return Table.Get("ServiceCopyPayOther");
        }
    }

    /// <summary>Section title for the cash-given confirmation.</summary>
    public static string ServiceCopyChange
    {
        get
        {
            return Table.Get("ServiceCopyChange");
        }
    }

    /// <summary>Section title for the optional audit reason.</summary>
    public static string ServiceCopyReason
    {
        get
        {
            return Table.Get("ServiceCopyReason");
        }
    }

    /// <summary>The confirm line under the search result — what a copy of
    /// this one IS on the document.</summary>
    public static string ServiceCopyReprintHint(object detail)
    {
        // "detail" is one object inserted as given. Whatever describes the copy must be composed
        // before this call.
        return Table.Format("ServiceCopyReprintHint", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("detail", detail)});
    }

    /// <summary>"Чаевые" -
    /// the day-page section (gm-8vk).</summary>
    public static string ServiceTipsBtn
    {
        get
        {
            return Table.Get("ServiceTipsBtn");
        }
    }

    /// <summary>Window title (REQ-04).</summary>
    public static string ServiceTipsTitle
    {
        get
        {
            return Table.Get("ServiceTipsTitle");
        }
    }

    public static string ServiceTipsHint
    {
        get
        {
            return Table.Get("ServiceTipsHint");
        }
    }

    /// <summary>"Смена {name} от {date}".</summary>
    public static string ServiceTipsShiftOf(object name, object date)
    {
        // "name" and "date" go in unchanged. The shown date format is whatever the passed value
        // and Table.Format produce, with no conversion here.
        return Table.Format("ServiceTipsShiftOf", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name), new System.ValueTuple<string, object>("date", date)});
    }

    /// <summary>REQ-02: the number beside the field - a write never erases
    /// what was read.</summary>
    public static string ServiceTipsDeclared(object amount)
    {
        // Only the declared amount is inserted, with no currency handling in this method.
        return Table.Format("ServiceTipsDeclared", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("amount", amount)});
    }

    /// <summary>Field prompt.</summary>
    public static string ServiceTipsAmount
    {
        get
        {
            return Table.Get("ServiceTipsAmount");
        }
    }

    /// <summary>Save verb.</summary>
    public static string ServiceTipsSave
    {
        get
        {
            return Table.Get("ServiceTipsSave");
        }
    }

    /// <summary>REQ-06: only with a declared value.</summary>
    public static string ServiceTipsClear
    {
        get
        {
            // Fixed text. Whether the button appears at all is decided by the caller, not by this
            // accessor.
            return Table.Get("ServiceTipsClear");
        }
    }

    /// <summary>REQ-09: committed - reported (incl. query-back).</summary>
    public static string ServiceTipsSaved
    {
        get
        {
            return Table.Get("ServiceTipsSaved");
        }
    }

    /// <summary>Parser refused (REQ-03) - nothing travelled.</summary>
    public static string ServiceTipsInvalid
    {
        get
        {
            return Table.Get("ServiceTipsInvalid");
        }
    }

    /// <summary>Honest verdict - the value is unknown.</summary>
    public static string ServiceTipsError
    {
        get
        {
            return Table.Get("ServiceTipsError");
        }
    }

    public static string ServiceTipsLocked
    {
        // Locked, Error, Forbidden and NoCashier are separate keys, each for one distinct tips
        // outcome.
        get
        {
            return Table.Get("ServiceTipsLocked");
        }
    }

    /// <summary>Opening note until the read answers (REQ-07).</summary>
    public static string ServiceTipsLoading
    {
        get
        {
            return Table.Get("ServiceTipsLoading");
        }
    }

    public static string ServiceTipsNoShift(object name)
    {
        // Takes the employee name because there is no shift to name. Contrast ServiceTipsShiftOf,
        // which needs both a name and a date.
        return Table.Format("ServiceTipsNoShift", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>REQ-10: binding unresolved.</summary>
    public static string ServiceTipsNoCashier
    {
        get
        {
            return Table.Get("ServiceTipsNoCashier");
        }
    }

    /// <summary>The host's verdict, site-localized (gm-fzz REQ-11's
    /// machine-key rule; AUTH-1: never the injected identity).</summary>
    public static string ServiceTipsForbidden
    {
        get
        {
            return Table.Get("ServiceTipsForbidden");
        }
    }

    /// <summary>The surface name (GUEST-BILL-SPLIT REQ-01/REQ-10) - site-prefixed:
    /// the contour carries no catalog string for it.</summary>
    public static string ServiceGuestBill
    {
        get
        {
            return Table.Get("ServiceGuestBill");
        }
    }

    /// <summary>The always-visible banner line over the menu - the fact, not
    /// a promise ("… waiting for payment").</summary>
    public static string ServiceGuestBillBanner(object n)
    {
        // "n" goes in as passed. Any plural agreement of the surrounding words has to live in the
        // catalog text, since no count-based choice is made here.
        return Table.Format("ServiceGuestBillBanner", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n)});
    }

    /// <summary>Nothing sent today — whole-bill only (REQ-05).</summary>
    public static string ServiceGuestBillEmpty
    {
        get
        {
            return Table.Get("ServiceGuestBillEmpty");
        }
    }

    public static string ServiceGuestBillAll
    {
        get
        {
            // GuestBillAll, GuestBillHint and GuestPrecheck are fixed labels with no arguments.
            return Table.Get("ServiceGuestBillAll");
        }
    }

    public static string ServiceGuestBillHint
    {
        get
        {
            return Table.Get("ServiceGuestBillHint");
        }
    }

    public static string ServiceGuestPrecheck
    {
        get
        {
            return Table.Get("ServiceGuestPrecheck");
        }
    }

    /// <summary>Pay verb on a row (gm-8ki REQ-01) - "Оплатить", the check's
    /// half of the bay's "Оплачено" pair.</summary>
    public static string ServiceGuestPay
    {
        get
        {
            return Table.Get("ServiceGuestPay");
        }
    }

    /// <summary>"Чек {n}" - the bay's bill-label twin (gm-cec REQ-04).</summary>
    public static string ServiceGuestPaperLabel(object n)
    {
        // Only the number "n" is inserted. The catalog text supplies the word before it.
        return Table.Format("ServiceGuestPaperLabel", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n)});
    }

    /// <summary>"Оплатить чек {n} · {amount} ₸" - title (REQ-02).</summary>
    public static string ServiceGuestPayTitle(object n, object amount)
    {
        // If the catalog text carries the currency sign, as the summary shows, the amount must be
        // passed without one. Passing "1500 ₸" would print the sign twice.
        return Table.Format("ServiceGuestPayTitle", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n), new System.ValueTuple<string, object>("amount", amount)});
    }

    /// <summary>Confirm prompt (REQ-02) - pressing the pay verb is the
    /// register action, so the prompt asks it outright.</summary>
    public static string ServiceGuestPayHint
    {
        get
        {
            return Table.Get("ServiceGuestPayHint");
        }
    }

    public static string ServiceGuestPayDone(object n, object amount)
    {
        // Takes the same "n" and "amount" as ServiceGuestPayTitle. Passing the same pair lets the
        // confirmation repeat exactly what the title asked.
        return Table.Format("ServiceGuestPayDone", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n), new System.ValueTuple<string, object>("amount", amount)});
    }

    /// <summary>Whole-remainder send (REQ-03) names the equivalence: the bay
    /// will show its own Pay for the bill.</summary>
    public static string ServiceGuestPayWhole
    {
        get
        {
            return Table.Get("ServiceGuestPayWhole");
        }
    }

    /// <summary>REQ-03: a plain refuse when unsent orders remain — nothing
    /// travelled, nothing charged.</summary>
    public static string ServiceGuestPayUnsent
    {
        get
        {
            // Unsent, Blocked, Nothing, NoShift and Failed are five separate pay outcomes. Only
            // Failed covers relay-side errors; the others are refusals with nothing charged.
            return Table.Get("ServiceGuestPayUnsent");
        }
    }

    /// <summary>REQ-07/REQ-08: the order-level doors are shut (settled/void)
    /// — honest refuse; the poller resolves the tile.</summary>
    public static string ServiceGuestPayBlocked
    {
        get
        {
            return Table.Get("ServiceGuestPayBlocked");
        }
    }

    /// <summary>Every sent line paid already — a refresh, not a charge.</summary>
    public static string ServiceGuestPayNothing
    {
        get
        {
            return Table.Get("ServiceGuestPayNothing");
        }
    }

    /// <summary>No local cashier shift answers (host 409/NoOpenShift) —
    /// open one first.</summary>
    public static string ServiceGuestPayNoShift
    {
        get
        {
            return Table.Get("ServiceGuestPayNoShift");
        }
    }

    /// <summary>Relay-side failure — no network, relay/register refusal.</summary>
    public static string ServiceGuestPayFailed
    {
        get
        {
            return Table.Get("ServiceGuestPayFailed");
        }
    }

    public static string ServiceKktCopy
    {
        get
        {
            // ServiceKktCopy is the action label and reads its own key. ServiceKktCopyDone,
            // ServiceKktCopyFailed and ServiceKktCopyFallback carry the outcome texts.
            return Table.Get("ServiceKktCopy");
        }
    }

    /// <summary>Ack confirm — the same honest meaning as every cloud-touching
    /// action on the day screen.</summary>
    public static string ServiceKktCopyDone
    {
        get
        {
            return Table.Get("ServiceKktCopyDone");
        }
    }

    /// <summary>Honest fallback for a degenerate empty PascalCode (so the
    /// printed reason is never blank).</summary>
    public static string ServiceKktCopyFallback
    {
        get
        {
            return Table.Get("ServiceKktCopyFallback");
        }
    }

    /// <summary>{Reason} = the contour's stable PascalCode (model invariant
    /// I-4), shown verbatim — the sanctioned raw-code carve-out.</summary>
    public static string ServiceKktCopyFailed(object reason)
    {
        // This method does not substitute ServiceKktCopyFallback for an empty reason. An empty
        // value is inserted as it is, so that choice falls to the caller.
        return Table.Format("ServiceKktCopyFailed", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("reason", reason)});
    }

    /// <summary>CASHIER-SHIFT-CHANGE REQ-01 (гм-3sb): day-page verb opening
    /// the later-time correction dialog (POS-SHIFT-CHANGE-LIFECYCLE-CLOSEOUT TOP-02).</summary>
    public static string ServiceShiftChangeBtn
    {
        get
        {
            return Table.Get("ServiceShiftChangeBtn");
        }
    }

    public static string ServiceShiftChangeTitle
    {
        get
        {
            return Table.Get("ServiceShiftChangeTitle");
        }
    }

    public static string ServiceShiftChangeHint
    {
        get
        {
            return Table.Get("ServiceShiftChangeHint");
        }
    }

    /// <summary>REQ-01: placeholder while cashier relay loads.</summary>
    public static string ServiceShiftChangeLoading
    {
        get
        {
            return Table.Get("ServiceShiftChangeLoading");
        }
    }

    /// <summary>REQ-02: header echoes cashier; the current start clock is
    /// shown beside the new-start field so the date is never needed typed.</summary>
    public static string ServiceShiftChangeFor(object name)
    {
        // Only the cashier name is inserted. The start clock shown beside the field comes from
        // elsewhere, not from this string.
        return Table.Format("ServiceShiftChangeFor", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>REQ-02 "Начало смены".</summary>
    public static string ServiceShiftChangeStart
    {
        get
        {
            // Start and End are parallel field labels. Renaming one key without the other leaves
            // them mismatched in the dialog.
            return Table.Get("ServiceShiftChangeStart");
        }
    }

    /// <summary>REQ-02 "Конец смены" (parallel to start).</summary>
    public static string ServiceShiftChangeEnd
    {
        get
        {
            return Table.Get("ServiceShiftChangeEnd");
        }
    }

    public static string ServiceShiftChangeReason
    {
        get
        {
            // Fixed label with no placeholder, so the reason field carries no hint of required
            // length or content.
            return Table.Get("ServiceShiftChangeReason");
        }
    }

    /// <summary>REQ-09 verb.</summary>
    public static string ServiceShiftChangeSend
    {
        get
        {
            return Table.Get("ServiceShiftChangeSend");
        }
    }

    /// <summary>REQ-09: recorded verdict (any first-time success).</summary>
    public static string ServiceShiftChangeSent
    {
        get
        {
            return Table.Get("ServiceShiftChangeSent");
        }
    }

    public static string ServiceShiftChangeDuplicate
    {
        get
        {
            // Sent, Duplicate, Same and Started are four separate success-side verdicts. Showing
            // Sent for a duplicate would report a first-time success that did not happen.
            return Table.Get("ServiceShiftChangeDuplicate");
        }
    }

    public static string ServiceShiftChangeSame
    {
        get
        {
            return Table.Get("ServiceShiftChangeSame");
        }
    }

    public static string ServiceShiftChangeStarted
    {
        get
        {
            return Table.Get("ServiceShiftChangeStarted");
        }
    }

    /// <summary>REQ-05: LaterTimeForbidden — site-localized (AUTH-1: never
    /// the injected identity message).</summary>
    public static string ServiceShiftChangeNotYours
    {
        get
        {
            // NotYours, NotFound, InvalidTime and Forbidden are distinct refusals, each on its own
            // key. Merging them would lose which check refused.
            return Table.Get("ServiceShiftChangeNotYours");
        }
    }

    /// <summary>REQ-05 shift gone / typed-stale.</summary>
    public static string ServiceShiftChangeNotFound
    {
        get
        {
            return Table.Get("ServiceShiftChangeNotFound");
        }
    }

    public static string ServiceShiftChangeInvalidTime
    {
        get
        {
            // Fixed text. The rejected time is not echoed back to the user.
            return Table.Get("ServiceShiftChangeInvalidTime");
        }
    }

    /// <summary>REQ-05 cloud-tenancy-ambiguity surface: cashier-relay 403.</summary>
    public static string ServiceShiftChangeForbidden
    {
        get
        {
            return Table.Get("ServiceShiftChangeForbidden");
        }
    }

    /// <summary>REQ-09: unconfirmed (unreachable/5xx/unmatched 422) — no
    /// background re-delivery, retry IS a fresh send.</summary>
    public static string ServiceShiftChangeError
    {
        get
        {
            return Table.Get("ServiceShiftChangeError");
        }
    }

    public static string ServiceShiftChangeLoadError
    {
        get
        {
            // A load failure, LoadError, and a send failure, ServiceShiftChangeError, read
            // different keys. Before a send, only the first applies.
            return Table.Get("ServiceShiftChangeLoadError");
        }
    }

    /// <summary>REQ-09: own open shift absent at the workspace's own host —
    /// the dialog does not pretend a picker is empty.</summary>
    public static string ServiceShiftChangeNoShifts(object name)
    {
        return Table.Format("ServiceShiftChangeNoShifts", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    public static string ServiceShiftChangeNoShiftsOther(object name)
    {
        // Same "name" argument as ServiceShiftChangeNoShifts but a separate key, so the two
        // no-shift texts can differ.
        return Table.Format("ServiceShiftChangeNoShiftsOther", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>The receipts history window's title and the
    /// search verb.</summary>
    public static string ServiceReceiptsSearch
    {
        get
        {
            // One key serves as both the window title and the search verb. Rewording it changes
            // both places at once.
            return Table.Get("ServiceReceiptsSearch");
        }
    }

    public static string ServiceReceiptsPeriodAll
    {
        get
        {
            return Table.Get("ServiceReceiptsPeriodAll");
        }
    }

    /// <summary>"Сегодня"/"Вчера"/"Неделя"/"Месяц"/"Произвольный период" -
    /// period choices; дата/время начала and дата/время конца are the exact
    /// inclusive interval edges.</summary>
    public static string ServiceReceiptsPeriodToday
    {
        get
        {
            // Each period choice reads its own key. A new choice needs both a member here and a
            // catalog entry.
            return Table.Get("ServiceReceiptsPeriodToday");
        }
    }

    public static string ServiceReceiptsPeriodYesterday
    {
        get
        {
            return Table.Get("ServiceReceiptsPeriodYesterday");
        }
    }

    public static string ServiceReceiptsPeriodWeek
    {
        get
        {
            return Table.Get("ServiceReceiptsPeriodWeek");
        }
    }

    public static string ServiceReceiptsPeriodMonth
    {
        get
        {
            return Table.Get("ServiceReceiptsPeriodMonth");
        }
    }

    public static string ServiceReceiptsPeriodCustom
    {
        get
        {
            return Table.Get("ServiceReceiptsPeriodCustom");
        }
    }

    public static string ServiceReceiptsFrom
    {
        get
        {
            // From and To are labels only. The inclusive edges described above are not enforced by
            // these strings.
            return Table.Get("ServiceReceiptsFrom");
        }
    }

    public static string ServiceReceiptsTo
    {
        get
        {
            return Table.Get("ServiceReceiptsTo");
        }
    }

    /// <summary>"Загрузить ещё" / "Ещё {n}" - advances the bounded visible set
    /// to the next page; the count reads the catalog-confirmed unvisited
    /// matches.</summary>
    public static string ServiceReceiptsMore
    {
        get
        {
            // A fixed "more" label and a counted one are separate keys. ServiceReceiptsMoreCount
            // carries the number, while this accessor cannot.
            return Table.Get("ServiceReceiptsMore");
        }
    }

    public static string ServiceReceiptsMoreCount(object n)
    {
        // "n" is inserted as passed. This method does not check it against the number already
        // shown.
        return Table.Format("ServiceReceiptsMoreCount", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n)});
    }

    public static string ServiceReceiptsPayment
    {
        get
        {
            // The payment filter label, plus an "any" choice that clears that filter.
            return Table.Get("ServiceReceiptsPayment");
        }
    }

    public static string ServiceReceiptsAnyPayment
    {
        get
        {
            return Table.Get("ServiceReceiptsAnyPayment");
        }
    }

    /// <summary>PaymentType labels as this surface's words for the same facts
    /// — the whole legal set, with a neutral/unknown pass-through
    /// (ReceiptFilter.PaymentLabel).</summary>
    public static string ServiceReceiptsPayCash
    {
        get
        {
            // One key per payment type. A payment type added elsewhere has no label here until
            // both a member and a catalog entry exist.
            return Table.Get("ServiceReceiptsPayCash");
        }
    }

    public static string ServiceReceiptsPayCard
    {
        get
        {
            return Table.Get("ServiceReceiptsPayCard");
        }
    }

    public static string ServiceReceiptsPayOther
    {
        get
        {
            return Table.Get("ServiceReceiptsPayOther");
        }
    }

    public static string ServiceReceiptsPayGiftcard
    {
        get
        {
            return Table.Get("ServiceReceiptsPayGiftcard");
        }
    }

    public static string ServiceReceiptsPayDebt
    {
        get
        {
            return Table.Get("ServiceReceiptsPayDebt");
        }
    }

    public static string ServiceReceiptsTable
    {
        get
        {
            return Table.Get("ServiceReceiptsTable");
        }
    }

    /// <summary>Section placeholders (REQ-06).</summary>
    public static string ServiceReceiptsTablePlaceholder
    {
        get
        {
            // The placeholder for the table field; ServiceReceiptsItemPlaceholder does the same
            // for the item field.
            return Table.Get("ServiceReceiptsTablePlaceholder");
        }
    }

    public static string ServiceReceiptsItem
    {
        get
        {
            return Table.Get("ServiceReceiptsItem");
        }
    }

    public static string ServiceReceiptsItemPlaceholder
    {
        get
        {
            return Table.Get("ServiceReceiptsItemPlaceholder");
        }
    }

    public static string ServiceReceiptsLast4
    {
        get
        {
            return Table.Get("ServiceReceiptsLast4");
        }
    }

    public static string ServiceReceiptsLast4Hint
    {
        get
        {
            // Fixed hint text. How many digits the field accepts is not checked by this accessor.
            return Table.Get("ServiceReceiptsLast4Hint");
        }
    }

    public static string ServiceReceiptsDiscount
    {
        get
        {
            return Table.Get("ServiceReceiptsDiscount");
        }
    }

    /// <summary>Counts/summary (REQ-09).</summary>
    public static string ServiceReceiptsShownOf(object shown, object total)
    {
        // Both numbers are inserted as given. For 50 shown of 137 the caller passes shown 50 and
        // total 137, and nothing here checks that shown does not exceed total.
        return Table.Format("ServiceReceiptsShownOf", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("shown", shown), new System.ValueTuple<string, object>("total", total)});
    }

    public static string ServiceReceiptsNoMatches
    {
        get
        {
            // NoMatches and Reset are separate keys: the empty-result line and the action that
            // clears the filters.
            return Table.Get("ServiceReceiptsNoMatches");
        }
    }

    public static string ServiceReceiptsReset
    {
        get
        {
            return Table.Get("ServiceReceiptsReset");
        }
    }

    /// <summary>BARCODE-BIND T1.7 (гм-1gd). Shared by the window title and the
    /// corrective command (NP-13: they open the same sheet). A noun - the
    /// verb wears the button face, not the label string
    /// (gm-8gz REMAPPED REQ-01): one verb, one place.</summary>
    public static string BarcodeBindTitle
    {
        get
        {
            // The same key serves both the window title and the command label, so one rewording
            // changes both.
            return Table.Get("BarcodeBindTitle");
        }
    }

    public static string BarcodeBindNotFound(object code)
    {
        // The scanned code is inserted as given. An unreadable scan appears exactly as it arrived.
        return Table.Format("BarcodeBindNotFound", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("code", code)});
    }

    /// <summary>Under the title - what the window expects from the operator:
    /// pick the case, then scan (the scan is the second STEP, not bypassed).</summary>
    public static string BarcodeBindHint
    {
        get
        {
            return Table.Get("BarcodeBindHint");
        }
    }

    public static string BarcodeBindSearchPlaceholder
    {
        get
        {
            // Search placeholder; its text is independent of ServiceReceiptsItemPlaceholder.
            return Table.Get("BarcodeBindSearchPlaceholder");
        }
    }

    /// <summary>Nothing matched the query - a label, not the "A / B" chips of a
    /// real ambiguity.</summary>
    public static string BarcodeBindNoMatches
    {
        get
        {
            return Table.Get("BarcodeBindNoMatches");
        }
    }

    /// <summary>The scan that will be bound, echoed in the corner the scanner
    /// writes into - confirm the code before binding.</summary>
    public static string BarcodeBindCodeChip(object code)
    {
        // "code" alone. The item name appears only in ServiceBindConfirm and ServiceBindDone,
        // which take both values.
        return Table.Format("BarcodeBindCodeChip", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("code", code)});
    }

    /// <summary>The confirmation ledge - a first scan only STAGES; {code} and
    /// {name} must repeat at Bind, else a mis-stage cannot bind.</summary>
    public static string BarcodeBindConfirm(object code, object name)
    {
        // Both "code" and "name" must be passed. The catalog text decides how they are arranged,
        // and a null for either is handed on to Table.Format unchecked.
        return Table.Format("BarcodeBindConfirm", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("code", code), new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>Confirms a staged pair (the same code re-scanned is also
    /// accepted but never advertised as the path - one press would invite an
    /// accidental second scan).</summary>
    public static string BarcodeBindBind
    {
        get
        {
            return Table.Get("BarcodeBindBind");
        }
    }

    /// <summary>Abandons the stage; after a completed bind the same button
    /// reads "close" (the window stays open for the NEXT pair - the whole
    /// point of the multi-bind loop).</summary>
    public static string BarcodeBindBack
    {
        get
        {
            return Table.Get("BarcodeBindBack");
        }
    }

    /// <summary>"matched" - the direction-neutral success line (REQ-05 point 2;
    /// guest acceptance eb8f4ee). {code} and {name} are ALWAYS present so the
    /// operator can verify the pairing at a glance - the window stays open.</summary>
    public static string BarcodeBindDone(object code, object name)
    {
        // The same two names as BarcodeBindConfirm. Passing the same pair lets the success line
        // repeat exactly what was confirmed.
        return Table.Format("BarcodeBindDone", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("code", code), new System.ValueTuple<string, object>("name", name)});
    }

    public static string BarcodeBindAddToTicket
    {
        get
        {
            // AddToTicket, Undo, Undone, Close and Variants are fixed labels with no arguments.
            return Table.Get("BarcodeBindAddToTicket");
        }
    }

    public static string BarcodeBindUndo
    {
        get
        {
            return Table.Get("BarcodeBindUndo");
        }
    }

    public static string BarcodeBindUndone
    {
        get
        {
            return Table.Get("BarcodeBindUndone");
        }
    }

    public static string BarcodeBindClose
    {
        get
        {
            return Table.Get("BarcodeBindClose");
        }
    }

    public static string BarcodeBindVariants
    {
        get
        {
            return Table.Get("BarcodeBindVariants");
        }
    }

    public static string BarcodeBindTaken(object name)
    {
        // Takes only the name of the item that already holds the code. The code itself is not
        // inserted.
        return Table.Format("BarcodeBindTaken", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    /// <summary>Code already wears something else - refused BEFORE any host traffic.</summary>
    public static string BarcodeBindNotBindable
    {
        get
        {
            return Table.Get("BarcodeBindNotBindable");
        }
    }

    /// <summary>Item deleted here while the sheet was open -
    /// site-localized.</summary>
    public static string BarcodeBindItemNotFound
    {
        get
        {
            return Table.Get("BarcodeBindItemNotFound");
        }
    }

    /// <summary>Honest refuse: call refused and no local basis proves the
    /// right is held here (gm-9ie Ст.18 posture).</summary>
    public static string BarcodeBindNoRight
    {
        get
        {
            return Table.Get("BarcodeBindNoRight");
        }
    }

    public static string BarcodeBindFailed
    {
        get
        {
            // The catch-all bind failure, kept apart from NotBindable, ItemNotFound and NoRight.
            return Table.Get("BarcodeBindFailed");
        }
    }

    public static string BarcodeBindPinHint
    {
        get
        {
            // Fixed text. Unlike ServiceItemEditPinHint, it does not take an action name.
            return Table.Get("BarcodeBindPinHint");
        }
    }

    /// <summary>PIN authenticated but without the barcode right — confirmable:
    /// Bind re-runs the auth window.</summary>
    public static string BarcodeBindPinNoRight
    {
        get
        {
            return Table.Get("BarcodeBindPinNoRight");
        }
    }

    public static string WriteoffCommand
    {
        get
        {
            // The command label. The two Blocked keys below are its refusals: one for an order in
            // progress, one for nothing to write off.
            return Table.Get("WriteoffCommand");
        }
    }

    public static string WriteoffBlockedOrder
    {
        get
        {
            return Table.Get("WriteoffBlockedOrder");
        }
    }

    public static string WriteoffBlockedEmpty
    {
        get
        {
            return Table.Get("WriteoffBlockedEmpty");
        }
    }

    public static string WriteoffTitle
    {
        get
        {
            return Table.Get("WriteoffTitle");
        }
    }

    public static string WriteoffIntro
    {
        get
        {
            return Table.Get("WriteoffIntro");
        }
    }

    public static string WriteoffLinesTitle
    {
        get
        {
            return Table.Get("WriteoffLinesTitle");
        }
    }

    public static string WriteoffReasonLabel
    {
        get
        {
            return Table.Get("WriteoffReasonLabel");
        }
    }

    public static string WriteoffReasonSpoilage
    {
        // One key per reason. A new reason needs both a member here and a catalog entry, and the
        // printed form reads its reason label from WriteoffBlankReason, not from these.
        get
        {
            return Table.Get("WriteoffReasonSpoilage");
        }
    }

    public static string WriteoffReasonWaste
    {
        get
        {
            return Table.Get("WriteoffReasonWaste");
        }
    }

    public static string WriteoffReasonBreakage
    {
        get
        {
            return Table.Get("WriteoffReasonBreakage");
        }
    }

    public static string WriteoffReasonStaffMeal
    {
        get
        {
            return Table.Get("WriteoffReasonStaffMeal");
        }
    }

    public static string WriteoffReasonTasting
    {
        get
        {
            return Table.Get("WriteoffReasonTasting");
        }
    }

    public static string WriteoffReasonShortage
    {
        get
        {
            return Table.Get("WriteoffReasonShortage");
        }
    }

    public static string WriteoffReasonOther
    {
        get
        {
            return Table.Get("WriteoffReasonOther");
        }
    }

    public static string WriteoffNoteLabel
    {
        get
        {
            // The note label and its placeholder are separate keys.
            return Table.Get("WriteoffNoteLabel");
        }
    }

    public static string WriteoffNotePlaceholder
    {
        get
        {
            return Table.Get("WriteoffNotePlaceholder");
        }
    }

    public static string WriteoffPrintBlank
    {
        get
        {
            return Table.Get("WriteoffPrintBlank");
        }
    }

    public static string WriteoffNeedsApproval
    {
        get
        {
            // Fixed text. The approver's name is inserted only through WriteoffApprovalDetail.
            return Table.Get("WriteoffNeedsApproval");
        }
    }

    public static string WriteoffConfirm
    {
        get
        {
            return Table.Get("WriteoffConfirm");
        }
    }

    public static string WriteoffCancel
    {
        get
        {
            return Table.Get("WriteoffCancel");
        }
    }

    public static string WriteoffDone(object n)
    {
        // "n" is inserted as passed. Any plural agreement of the surrounding words has to live in
        // the catalog text.
        return Table.Format("WriteoffDone", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("n", n)});
    }

    public static string WriteoffSaveError
    {
        get
        {
            // SaveError, NoRight and Offline are three distinct write-off failures, each on its
            // own key.
            return Table.Get("WriteoffSaveError");
        }
    }

    public static string WriteoffNoRight
    {
        get
        {
            return Table.Get("WriteoffNoRight");
        }
    }

    public static string WriteoffOffline
    {
        get
        {
            return Table.Get("WriteoffOffline");
        }
    }

    public static string WriteoffBlankTitle
    {
        get
        {
            // Blank* keys are labels on the printed form. They are separate from the on-screen
            // dialog labels above, even where the wording matches.
            return Table.Get("WriteoffBlankTitle");
        }
    }

    public static string WriteoffBlankReason
    {
        get
        {
            return Table.Get("WriteoffBlankReason");
        }
    }

    public static string WriteoffBlankEmployee
    {
        get
        {
            return Table.Get("WriteoffBlankEmployee");
        }
    }

    public static string WriteoffBlankApprovedBy
    {
        get
        {
            return Table.Get("WriteoffBlankApprovedBy");
        }
    }

    public static string WriteoffBlankNote
    {
        get
        {
            return Table.Get("WriteoffBlankNote");
        }
    }

    /// <summary>gm-as0 REQ-09/R6: a кухонный учётный бланк is NOT a fiscal
    /// document - the footer must say so.</summary>
    public static string WriteoffBlankNotFiscal
    {
        get
        {
            return Table.Get("WriteoffBlankNotFiscal");
        }
    }

    public static string WriteoffApprovalDetail(object name)
    {
        // Only the approver "name" is inserted.
        return Table.Format("WriteoffApprovalDetail", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    public static string PrintDocsMenuEntry
    {
        get
        {
            // The menu entry and the window title read different keys.
            return Table.Get("PrintDocsMenuEntry");
        }
    }

    public static string PrintDocsTitle
    {
        get
        {
            return Table.Get("PrintDocsTitle");
        }
    }

    public static string PrintDocsConfigure
    {
        get
        {
            return Table.Get("PrintDocsConfigure");
        }
    }

    public static string PrintDocsLongPress
    {
        // Long-press label and its hint are separate keys.
        get
        {
            return Table.Get("PrintDocsLongPress");
        }
    }

    public static string PrintDocsLongPressHint
    {
        get
        {
            return Table.Get("PrintDocsLongPressHint");
        }
    }

    public static string PrintDocsClose
    {
        get
        {
            return Table.Get("PrintDocsClose");
        }
    }

    public static string PrintDocsBack
    {
        get
        {
            return Table.Get("PrintDocsBack");
        }
    }

    public static string PrintDocsOverridden
    {
        get
        {
            return Table.Get("PrintDocsOverridden");
        }
    }

    public static string PrintDocsLevel
    {
        // Level labels. Point, Workspace and Device each have a matching Scope key and Source key
        // below, and all three must be renamed together to stay aligned.
        get
        {
            return Table.Get("PrintDocsLevel");
        }
    }

    public static string PrintDocsLevelPoint
    {
        get
        {
            return Table.Get("PrintDocsLevelPoint");
        }
    }

    public static string PrintDocsLevelWorkspace
    {
        get
        {
            return Table.Get("PrintDocsLevelWorkspace");
        }
    }

    public static string PrintDocsLevelDevice
    {
        get
        {
            return Table.Get("PrintDocsLevelDevice");
        }
    }

    public static string PrintDocsScopePoint
    {
        get
        {
            return Table.Get("PrintDocsScopePoint");
        }
    }

    public static string PrintDocsScopeWorkspace(object name)
    {
        // Only the workspace scope takes a name. The point and device scopes are fixed text.
        return Table.Format("PrintDocsScopeWorkspace", new System.ValueTuple<string, object>[]{new System.ValueTuple<string, object>("name", name)});
    }

    public static string PrintDocsScopeDevice
    {
        get
        {
            return Table.Get("PrintDocsScopeDevice");
        }
    }

    /// <summary>Single global reset button — wipes the current scope's override
    /// regardless of the active field selector (REQ-07, 2026-11-29 redesign).</summary>
    public static string PrintDocsReset
    {
        get
        {
            // Resets the current scope whatever field is selected, so the label should not name a
            // single field.
            return Table.Get("PrintDocsReset");
        }
    }

    /// <summary>Backward-compat alias preserved for the earlier release; new
    /// call sites should prefer <see cref="PrintDocsReset"/>.</summary>
    public static string PrintDocsFieldReset
    {
        get
        {
            // Reads its own key "PrintDocsFieldReset", not the key behind PrintDocsReset. The two
            // texts are kept apart in the catalog.
            return Table.Get("PrintDocsFieldReset");
        }
    }

    public static string PrintDocsSourceCatalog
    {
        // Source labels. Catalog, Legacy and OneTime have no matching Level key, unlike Point,
        // Workspace and Device.
        get
        {
            return Table.Get("PrintDocsSourceCatalog");
        }
    }

    public static string PrintDocsSourceLegacy
    {
        get
        {
            return Table.Get("PrintDocsSourceLegacy");
        }
    }

    public static string PrintDocsSourcePoint
    {
        get
        {
            return Table.Get("PrintDocsSourcePoint");
        }
    }

    public static string PrintDocsSourceWorkspace
    {
        get
        {
            return Table.Get("PrintDocsSourceWorkspace");
        }
    }

    public static string PrintDocsSourceDevice
    {
        get
        {
            return Table.Get("PrintDocsSourceDevice");
        }
    }

    public static string PrintDocsSourceOneTime
    {
        get
        {
            return Table.Get("PrintDocsSourceOneTime");
        }
    }

    public static string PrintDocsTabLook
    {
        // Tab labels for the print settings window, one key each.
        get
        {
            return Table.Get("PrintDocsTabLook");
        }
    }

    public static string PrintDocsTabBlocks
    {
        get
        {
            return Table.Get("PrintDocsTabBlocks");
        }
    }

    public static string PrintDocsTabPrinter
    {
        get
        {
            return Table.Get("PrintDocsTabPrinter");
        }
    }

    public static string PrintDocsTabAuto
    {
        get
        {
            return Table.Get("PrintDocsTabAuto");
        }
    }

    public static string PrintDocsFontSize
    {
        get
        {
            // Label only. The allowed size range is not set by this string.
            return Table.Get("PrintDocsFontSize");
        }
    }
}
