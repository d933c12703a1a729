/*
 * Holds every UI text of the companion view of the station's money queue, with English as the
 * property defaults and Russian and Georgian as ready static instances. Ru, Ka and any other
 * non-English language take their reconcile texts from PosAppStrings.Table through WithDictionary,
 * which copies the record with those texts replaced. ForLocale turns the key from
 * GarvoraLanguage.Key into an instance: the shared Ru or Ka, a fresh default for "" or "en", or a
 * fresh English base with that language's table texts. State, Code, CashierReason and Outcome turn
 * wire strings into display text. Line uses them to build one table row.
 */
using System;
using System.Collections.Generic;
using DravaTra.App.Strings;
using Garvora.UI.Localization;

namespace DravaTra.App.Companions;

/// <summary>
/// Texts of the companion-side view of the station's money queue (fiscal receipts and
/// payments). Read-only on this side: a cashier approves or rejects requests at the
/// station, this surface shows the state.
///
/// English is the default; Russian and Georgian are built in. The reconcile texts are
/// read from the string table of the language.
/// </summary>
public sealed record StationMoneyTexts
{
    public string Title { get; init; } = "Receipts and payments";
    /// <summary>
    /// Shown to the user as a fixed notice: the state seen here is read from the station and is not
    /// a result of this device.
    /// </summary>
    public string Note { get; init; } = "Receipts and card payments are made only by the station. A request is not a payment: the status below is read from the station.";
    public string AwaitingTitle { get; init; } = "Waiting for the cashier";
    /// <summary>
    /// Heading paired with the "unknown" wire state. UnknownNote below tells the user not to retry,
    /// which matches the "outcome_unknown" code text.
    /// </summary>
    public string UnknownTitle { get; init; } = "Outcome unknown — reconciliation";
    public string UnknownNote { get; init; } = "Do not repeat: the station reconciles with the fiscal device and terminal log. If it stays unknown, check the device report.";
    public string ActiveTitle { get; init; } = "In progress";
    public string RecentTitle { get; init; } = "Recent";
    public string Empty { get; init; } = "No receipt or payment requests.";
    /// <summary>
    /// Fallback text for when the station offers no list, so the only way to see a request is by id
    /// through Lookup.
    /// </summary>
    public string ListUnsupported { get; init; } = "The station does not publish its list yet — check a request by its id.";
    public string Approve { get; init; } = "Approve";
    public string Reject { get; init; } = "Reject";
    /// <summary>
    /// Confirmation text for Reject. It states that rejecting is final and that a later request
    /// counts as a new attempt, not a resend.
    /// </summary>
    public string RejectQuestion { get; init; } = "Reject this request? The receipt or payment will not be made; a new request will be a new attempt.";
    public string SignInFirst { get; init; } = "To approve requests, connect this POS to the station and sign in as a cashier.";
    public string NoApproveRight { get; init; } = "The signed-in employee may not approve requests at the station.";
    /// <summary>
    /// "{name}" here and in SignedInAs is a literal placeholder. The caller must replace it; it is
    /// not a format string.
    /// </summary>
    public string SignInAs { get; init; } = "Sign in to the station as {name}";
    public string PinHint { get; init; } = "Station PIN";
    public string SignIn { get; init; } = "Sign in";
    public string SignOut { get; init; } = "Sign out";
    public string SignedInAs { get; init; } = "Signed in to the station: {name}";
    public string LookupHint { get; init; } = "Request id";
    public string Lookup { get; init; } = "Check";
    public string Refresh { get; init; } = "Refresh";
    public string Receipt { get; init; } = "Receipt";
    public string Payment { get; init; } = "Payment";
    public string Refund { get; init; } = "Refund";
    /// <summary>
    /// RequestedBy, ApprovedBy, CashierOnReceipt and ReconciledBy are filled by Line with
    /// string.Replace on "{name}". A translation that drops the placeholder shows the label with no
    /// name instead of failing.
    /// </summary>
    public string RequestedBy { get; init; } = "requested: {name}";
    public string ApprovedBy { get; init; } = "approved: {name}";
    public string CashierOnReceipt { get; init; } = "cashier on the receipt: {name}";
    /// <summary>
    /// Line shows this text in place of an approver when the intent's Approval is "none".
    /// </summary>
    public string SelfIssued { get; init; } = "issued by the employee's role";
    public string ReconciledBy { get; init; } = "reconciled: {name}";
    /// <summary>
    /// Line adds this or Electronic only for done fiscal intents. Any Medium other than
    /// "electronic" falls to this paper text.
    /// </summary>
    public string PaperToHand { get; init; } = "printed on paper — hand it to the guest";
    public string Electronic { get; init; } = "electronic receipt";
    /// <summary>
    /// By default every instance shares the one static EnStates dictionary. Ru and Ka supply their
    /// own dictionaries, and State falls back to the raw wire state for any key not found.
    /// </summary>
    public IReadOnlyDictionary<string, string> States { get; init; } = EnStates;
    /// <summary>
    /// Code checks ReconcileCodes first and only then this dictionary. A code in neither is shown
    /// as the raw code string.
    /// </summary>
    public IReadOnlyDictionary<string, string> Codes { get; init; } = EnCodes;

    /// <summary>
    /// English wire-state texts, always available. Every state has its own wording: a
    /// request the station has run is never shown as undone.
    /// </summary>
    private static readonly Dictionary<string, string> EnStates = new()
    {
        ["awaiting_approval"]        = "waiting for the cashier",
        ["approved"]                 = "approved — the station is executing",
        ["executing"]                = "executing at the station",
        ["succeeded"]                = "done",
        ["failed_before_execution"]  = "not done",
        ["unknown"]                  = "outcome unknown — reconciliation",
        ["rejected_by_cashier"]      = "rejected by the cashier",
        ["reconciled_succeeded"]     = "done (reconciled)",
        ["reconciled_failed"]        = "not done (reconciled)",
    };

    /// <summary>
    /// English codes of refused requests; any other code is shown as it is.
    /// </summary>
    private static readonly Dictionary<string, string> EnCodes = new()
    {
        ["money_not_paired"] = "Connect this POS to the station first (button «Connect this POS» below).",
        ["money_sent_no_answer"] = "Sent, but the station has not answered — it will be resent with the same id; the result is read from the station.",
        ["staff_session_required"] = "Sign in to the station first.",
        ["grant_expired"]       = "Sign in to the station again.",
        ["grant_stale"]         = "Sign in to the station again.",
        ["forbidden_scope"]     = "The employee's role at the station does not allow this.",
        ["intent_state"]        = "The request has already been decided.",
        ["unknown_entity"]      = "The station does not know this request.",
        ["outcome_unknown"]     = "The previous attempt has an unknown outcome — the station reconciles it, no new attempt.",
        ["country_order"]       = "The country rules require a different order of receipt and payment.",
        ["country_disabled"]    = "Not allowed by the country rules at this station.",
        ["settlement_incomplete"] = "The bill cannot be closed yet.",
        ["unknown_kind"]        = "The station does not accept this action yet.",
        ["station_disabled"]    = "Station mode is off on this PC.",
        ["device_busy"]         = "The terminal is busy with another payment.",
        ["invalid_command"]     = "Check the request id.",
        ["unreachable"]         = "Garvora Bridge on this PC does not answer.",
        ["no_bridge"]           = "Garvora Bridge on this PC does not answer.",
    };

    /// <summary>The built-in Russian texts.</summary>
    public static readonly StationMoneyTexts Ru = new StationMoneyTexts()
    {
        Title = "Чеки и оплаты",
        Note = "Чек и оплату картой выполняет только станция. Запрос — ещё не оплата: статус ниже прочитан у станции.",
        AwaitingTitle = "Ждут кассира",
        UnknownTitle = "Исход неизвестен — сверка",
        UnknownNote = "Не повторяйте: станция сверяет с журналом ККТ и терминала. Если исход так и не известен — проверьте отчёт устройства.",
        ActiveTitle = "Выполняются",
        RecentTitle = "Недавние",
        Empty = "Запросов на чек и оплату нет.",
        ListUnsupported = "Станция пока не публикует список — проверьте запрос по его номеру.",
        Approve = "Подтвердить",
        Reject = "Отклонить",
        RejectQuestion = "Отклонить запрос? Чек или оплата не будут выполнены; новый запрос будет новой попыткой.",
        SignInFirst = "Чтобы подтверждать запросы, подключите эту кассу к станции и войдите кассиром.",
        NoApproveRight = "Вошедшему сотруднику станция не разрешает подтверждать запросы.",
        SignInAs = "Войти на станции как {name}",
        PinHint = "PIN станции",
        SignIn = "Войти",
        SignOut = "Выйти",
        SignedInAs = "Вход на станции: {name}",
        LookupHint = "Номер запроса",
        Lookup = "Проверить",
        Refresh = "Обновить",
        Receipt = "Чек",
        Payment = "Оплата",
        Refund = "Возврат",
        RequestedBy = "запросил: {name}",
        ApprovedBy = "подтвердил: {name}",
        CashierOnReceipt = "кассир в чеке: {name}",
        SelfIssued = "выпуск по роли сотрудника",
        ReconciledBy = "сверил: {name}",
        PaperToHand = "напечатан на бумаге — передайте гостю",
        Electronic = "электронный чек",
        States = new Dictionary<string, string>
        {
            ["awaiting_approval"] = "ждёт кассира",
            ["approved"] = "подтверждено — выполняет станция",
            ["executing"] = "выполняется на станции",
            ["succeeded"] = "выполнено",
            ["failed_before_execution"] = "не выполнено",
            ["unknown"] = "исход неизвестен — сверка",
            ["rejected_by_cashier"] = "отклонено кассиром",
            ["reconciled_succeeded"] = "выполнено (сверено)",
            ["reconciled_failed"] = "не выполнено (сверено)",
        },
        Codes = new Dictionary<string, string>
        {
            ["money_not_paired"] = "Сначала подключите эту кассу к станции (кнопка «Подключить эту кассу» ниже).",
            ["money_sent_no_answer"] = "Отправлено, но станция не ответила — уйдёт повторно с тем же номером; итог читается у станции.",
            ["staff_session_required"] = "Сначала войдите на станции.",
            ["grant_expired"] = "Войдите на станции снова.",
            ["grant_stale"] = "Войдите на станции снова.",
            ["forbidden_scope"] = "Роль сотрудника на станции этого не позволяет.",
            ["intent_state"] = "По запросу уже решено.",
            ["unknown_entity"] = "Станция не знает такой запрос.",
            ["outcome_unknown"] = "Исход прошлой попытки неизвестен — станция сверяет, новой попытки не будет.",
            ["country_order"] = "Правила страны требуют другой порядок чека и оплаты.",
            ["country_disabled"] = "Не разрешено правилами страны на этой станции.",
            ["settlement_incomplete"] = "Счёт пока нельзя закрыть.",
            ["unknown_kind"] = "Станция пока не принимает это действие.",
            ["station_disabled"] = "Режим станции на этом ПК выключен.",
            ["device_busy"] = "Терминал занят другой оплатой.",
            ["invalid_command"] = "Проверьте номер запроса.",
            ["unreachable"] = "Garvora Bridge на этом ПК не отвечает.",
            ["no_bridge"] = "Garvora Bridge на этом ПК не отвечает.",
        },
    }.WithDictionary("ru");

    /// <summary>The built-in Georgian texts.</summary>
    public static readonly StationMoneyTexts Ka = new StationMoneyTexts()
    {
        Title = "ჩეკები და გადახდები",
        Note = "ჩეკს და ბარათით გადახდას მხოლოდ სადგური ასრულებს. მოთხოვნა ჯერ არ არის გადახდა: ქვემოთ სტატუსი სადგურიდან არის წაკითხული.",
        AwaitingTitle = "ელოდება მოლარეს",
        UnknownTitle = "შედეგი უცნობია — შემოწმება",
        UnknownNote = "ნუ გაიმეორებთ: სადგური ამოწმებს ფისკალური აპარატის და ტერმინალის ჟურნალით. თუ შედეგი უცნობი რჩება — შეამოწმეთ მოწყობილობის ანგარიში.",
        ActiveTitle = "სრულდება",
        RecentTitle = "ბოლოდროინდელი",
        Empty = "ჩეკის და გადახდის მოთხოვნები არ არის.",
        ListUnsupported = "სადგური ჯერ არ აქვეყნებს სიას — შეამოწმეთ მოთხოვნა მისი ნომრით.",
        Approve = "დადასტურება",
        Reject = "უარყოფა",
        RejectQuestion = "უარვყოთ მოთხოვნა? ჩეკი ან გადახდა არ შესრულდება; ახალი მოთხოვნა ახალი მცდელობა იქნება.",
        SignInFirst = "მოთხოვნების დასადასტურებლად დააკავშირეთ ეს სალარო სადგურთან და შედით მოლარედ.",
        NoApproveRight = "შესულ თანამშრომელს სადგური მოთხოვნების დადასტურების უფლებას არ აძლევს.",
        SignInAs = "სადგურზე შესვლა როგორც {name}",
        PinHint = "სადგურის PIN",
        SignIn = "შესვლა",
        SignOut = "გასვლა",
        SignedInAs = "სადგურზე შესულია: {name}",
        LookupHint = "მოთხოვნის ნომერი",
        Lookup = "შემოწმება",
        Refresh = "განახლება",
        Receipt = "ჩეკი",
        Payment = "გადახდა",
        Refund = "დაბრუნება",
        RequestedBy = "მოითხოვა: {name}",
        ApprovedBy = "დაადასტურა: {name}",
        CashierOnReceipt = "მოლარე ჩეკზე: {name}",
        SelfIssued = "გაცემულია თანამშრომლის როლით",
        ReconciledBy = "შეამოწმა: {name}",
        PaperToHand = "დაიბეჭდა ქაღალდზე — გადაეცით სტუმარს",
        Electronic = "ელექტრონული ჩეკი",
        States = new Dictionary<string, string>
        {
            ["awaiting_approval"] = "ელოდება მოლარეს",
            ["approved"] = "დადასტურებულია — ასრულებს სადგური",
            ["executing"] = "სრულდება სადგურზე",
            ["succeeded"] = "შესრულდა",
            ["failed_before_execution"] = "არ შესრულდა",
            ["unknown"] = "შედეგი უცნობია — შემოწმება",
            ["rejected_by_cashier"] = "მოლარემ უარყო",
            ["reconciled_succeeded"] = "შესრულდა (შემოწმებულია)",
            ["reconciled_failed"] = "არ შესრულდა (შემოწმებულია)",
        },
        Codes = new Dictionary<string, string>
        {
            ["money_not_paired"] = "ჯერ დააკავშირეთ ეს სალარო სადგურთან (ღილაკი ქვემოთ).",
            ["money_sent_no_answer"] = "გაიგზავნა, მაგრამ სადგურს არ უპასუხია — ხელახლა გაიგზავნება იმავე ნომრით; შედეგი სადგურიდან იკითხება.",
            ["staff_session_required"] = "ჯერ შედით სადგურზე.",
            ["grant_expired"] = "ხელახლა შედით სადგურზე.",
            ["grant_stale"] = "ხელახლა შედით სადგურზე.",
            ["forbidden_scope"] = "თანამშრომლის როლი სადგურზე ამის უფლებას არ იძლევა.",
            ["intent_state"] = "მოთხოვნაზე უკვე გადაწყვეტილია.",
            ["unknown_entity"] = "სადგურმა ასეთი მოთხოვნა არ იცის.",
            ["outcome_unknown"] = "წინა მცდელობის შედეგი უცნობია — სადგური ამოწმებს, ახალი მცდელობა არ იქნება.",
            ["country_order"] = "ქვეყნის წესები ჩეკისა და გადახდის სხვა თანმიმდევრობას მოითხოვს.",
            ["country_disabled"] = "ამ სადგურზე ქვეყნის წესებით დაუშვებელია.",
            ["settlement_incomplete"] = "ანგარიშის დახურვა ჯერ შეუძლებელია.",
            ["unknown_kind"] = "სადგური ჯერ არ იღებს ამ მოქმედებას.",
            ["station_disabled"] = "სადგურის რეჟიმი ამ კომპიუტერზე გამორთულია.",
            ["device_busy"] = "ტერმინალი სხვა გადახდით არის დაკავებული.",
            ["invalid_command"] = "შეამოწმეთ მოთხოვნის ნომერი.",
            ["unreachable"] = "Garvora Bridge ამ კომპიუტერზე არ პასუხობს.",
            ["no_bridge"] = "Garvora Bridge ამ კომპიუტერზე არ პასუხობს.",
        },
    }.WithDictionary("ka");

    /// <summary>
    /// The reconcile texts, read from the string table (English by default).
    /// </summary>
    public string ReconcileIssued { get; init; } = Dict("WinPosReconcileIssued", "en");
    /// <summary>
    /// These English defaults run at every construction, so each new StationMoneyTexts() reads
    /// eleven strings and builds two dictionaries from the table. Ru and Ka also call
    /// WithDictionary, so the table is read during this type's static initialization, the first
    /// time the type is touched.
    /// </summary>
    public string ReconcileNotIssued { get; init; } = Dict("WinPosReconcileNotIssued", "en");
    public string ReconcileCharged { get; init; } = Dict("WinPosReconcileCharged", "en");
    public string ReconcileNotCharged { get; init; } = Dict("WinPosReconcileNotCharged", "en");
    public string ReconcileJournal { get; init; } = Dict("WinPosReconcileJournal", "en");
    public string ReconcileCashierNote { get; init; } = Dict("WinPosReconcileCashierNote", "en");
    public string ReconcileTitle { get; init; } = Dict("WinPosReconcileTitle", "en");
    public string ReconcileAsk { get; init; } = Dict("WinPosReconcileAsk", "en");
    public string ReconcileEvidence { get; init; } = Dict("WinPosReconcileEvidence", "en");
    public string ReconciledByJournal { get; init; } = Dict("WinPosReconciledByJournal", "en");
    public string EvidenceShown { get; init; } = Dict("WinPosReconcileEvidenceShown", "en");
    /// <summary>
    /// Keys are journal, journal_incomplete and terminal_undecided. CashierReason also maps other
    /// "journal_" reasons onto the journal entry.
    /// </summary>
    public IReadOnlyDictionary<string, string> CashierReasons { get; init; } = DictReasons("en");
    /// <summary>
    /// Reconcile-only refusal codes. Because Code looks here before Codes, an entry here wins over
    /// a Codes entry with the same key.
    /// </summary>
    public IReadOnlyDictionary<string, string> ReconcileCodes { get; init; } = DictCodes("en");


    /// <summary>
    /// Single gateway to the string table. Both the English defaults and WithDictionary go through
    /// it, so a key renamed in the table must be renamed here in both places.
    /// </summary>
    private static string Dict(string key, string lang)
        => PosAppStrings.Table.Get(key, lang);

    /// <summary>
    /// Built fresh on each call, so each instance gets its own dictionary. The three keys must stay
    /// in step with the wire reason strings CashierReason receives.
    /// </summary>
    private static Dictionary<string, string> DictReasons(string lang) => new()
    {
        ["journal"] = Dict("WinPosReconcileReasonJournal", lang),
        ["journal_incomplete"] = Dict("WinPosReconcileReasonIncomplete", lang),
        ["terminal_undecided"] = Dict("WinPosReconcileReasonTerminal", lang),
    };

    /// <summary>
    /// Same pattern for the reconcile refusal codes. A wire code missing here falls through to
    /// Codes in Code, then to the raw string.
    /// </summary>
    private static Dictionary<string, string> DictCodes(string lang) => new()
    {
        ["money_evidence_required"] = Dict("WinPosReconcileEvidenceRequired", lang),
        ["money_evidence_too_long"] = Dict("WinPosReconcileEvidenceTooLong", lang),
        ["money_awaiting_journal"] = Dict("WinPosReconcileAwaitingJournal", lang),
    };

    /// <summary>
    /// A copy with the reconcile texts of the language from the string table.
    /// </summary>
    public StationMoneyTexts WithDictionary(string lang) => this with
    {
        ReconcileIssued = Dict("WinPosReconcileIssued", lang),
        ReconcileNotIssued = Dict("WinPosReconcileNotIssued", lang),
        ReconcileCharged = Dict("WinPosReconcileCharged", lang),
        ReconcileNotCharged = Dict("WinPosReconcileNotCharged", lang),
        ReconcileJournal = Dict("WinPosReconcileJournal", lang),
        ReconcileCashierNote = Dict("WinPosReconcileCashierNote", lang),
        ReconcileTitle = Dict("WinPosReconcileTitle", lang),
        ReconcileAsk = Dict("WinPosReconcileAsk", lang),
        ReconcileEvidence = Dict("WinPosReconcileEvidence", lang),
        ReconciledByJournal = Dict("WinPosReconciledByJournal", lang),
        EvidenceShown = Dict("WinPosReconcileEvidenceShown", lang),
        CashierReasons = DictReasons(lang),
        ReconcileCodes = DictCodes(lang),
    };

    /// <summary>
    /// Text of a reconcile outcome: charged or not for a payment, issued or not for a receipt.
    /// </summary>
    public string Outcome(StationIntentView i, string outcome)
    {
        // The wire uses "issued" for both kinds, so a payment reported as "issued" reads as
        // charged. Any other value, including null or an unexpected string, counts as not issued
        // or not charged.
        var issued = outcome == "issued";
        // Only the exact type "payment" picks the charge texts. Every other type, "fiscal" or
        // anything unexpected, gets the receipt texts.
        if (i.Type == "payment") return issued ? ReconcileCharged : ReconcileNotCharged;
        // For example, type "fiscal" with outcome "issued" gives ReconcileIssued, and with outcome
        // "failed" gives ReconcileNotIssued.
        return issued ? ReconcileIssued : ReconcileNotIssued;
    }

    /// <summary>The cashier reason of the response, as text (<see cref="CashierReasons"/>).</summary>
    public string? CashierReason(string? reason)
    {
        // A missing reason means no reason line at all, so the caller gets null rather than an
        // empty string.
        if (reason is null) return null;
        // The exact match comes first, so "journal_incomplete" gets its own text. Only other
        // "journal_" reasons such as "journal_x" fall to the generic journal text below. The
        // prefix test is ordinal, so "Journal_x" returns null.
        if (CashierReasons.TryGetValue(reason, out var text)) return text;
        // journal_<code>: same text as journal
        return reason.StartsWith("journal_", StringComparison.Ordinal)
                && CashierReasons.TryGetValue("journal", out var journal)
                    ? journal
                    : null;
    }

    /// <summary>Text of a wire state.</summary>
    public string State(string s)
        => States.TryGetValue(s, out var t) ? t : s;

    /// <summary>Text of a wire code of the contract.</summary>
    public string Code(string? c)
        => c is null ? ""
            : ReconcileCodes.TryGetValue(c, out var rt) ? rt
            : Codes.TryGetValue(c, out var t) ? t
            : c;

    /// <summary>Table-row text of an intent: kind, amount, state and the audit trail.</summary>
    public string Line(StationIntentView i, Func<string, string?> name)
    {
        // The kind is chosen in order: payment first, then a fiscal kind of "refund", and
        // everything else is a receipt. For example, Type "fiscal" with FiscalKind "sale" shows as
        // Receipt.
        var kind = i.Type == "payment" ? Payment : i.FiscalKind == "refund" ? Refund : Receipt;
        // The head part is always present. For example, a payment with AmountMinor 12390 and state
        // "succeeded" in English gives "Payment · 123.90 · done". Money keeps two digits, so -5
        // gives "-0.05", and an unknown state shows its raw wire text.
        var parts = new List<string> { $"{kind} · {Money(i.AmountMinor)} · {State(i.State)}" };
        // The name delegate returning null is how a caller hides a person. The property pattern
        // skips the part rather than printing an empty name.
        if (name(i.ActorId) is { } requested)
            parts.Add(RequestedBy.Replace("{name}", requested));
        // When Approval is "none", ApprovedBy is not shown even if set, because the self-issued
        // text replaces the approver.
        if (i.Approval == "none")
            parts.Add(SelfIssued);
        else if (name(i.ApprovedBy) is { } approved)
            parts.Add(ApprovedBy.Replace("{name}", approved));
        // The legal cashier is shown only for fiscal intents. Payments never carry this part even
        // when LegalCashierId resolves.
        if (i.Type == "fiscal" && name(i.LegalCashierId) is { } cashier)
            parts.Add(CashierOnReceipt.Replace("{name}", cashier));
        // The value "journal" is not a person. It is shown as the ReconciledByJournal text inside
        // the "{name}" slot. Any other id is resolved through name, and if that returns null the
        // raw id is printed.
        if (i.ReconciledBy is { } by)
            parts.Add(ReconciledBy.Replace("{name}", by == "journal" ? ReconciledByJournal : name(by) ?? by));
        // EvidenceShown uses a "{text}" placeholder, not "{name}". Whitespace-only evidence is
        // skipped entirely.
        if (!string.IsNullOrWhiteSpace(i.ReconcileEvidence))
            parts.Add(EvidenceShown.Replace("{text}", i.ReconcileEvidence)!);
        // The medium hint appears only once a fiscal intent is done, so pending receipts and
        // payments never show it.
        if (i is { Done: true, Type: "fiscal" })
            parts.Add(i.Medium == "electronic" ? Electronic : PaperToHand);
        // The failure code text is added last and only when Failed is true and a code is present.
        // Code picks reconcile texts before general ones, then the raw code. All parts are joined
        // with the same " · " separator used in the head part.
        if (i.Failed && i.Code is { } c) parts.Add(Code(c));
        return string.Join(" · ", parts);
    }

    /// <summary>Minor units into major text ("123.90"). Two digits, always.</summary>
    public static string Money(long minor)
        => (minor < 0 ? "-" : "") + (Math.Abs(minor) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "."
           + (Math.Abs(minor) % 100).ToString("00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The base of a UI language (case-insensitive, en or en-US → en).</summary>
    public static StationMoneyTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) switch
    {
        "ru" => Ru,
        "ka" => Ka,
        "" or "en" => new(),
        var lang => new StationMoneyTexts().WithDictionary(lang),
    };
}
