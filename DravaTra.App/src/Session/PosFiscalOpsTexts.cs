/*
 * Holds the user-facing strings for fiscal cash register and card terminal operations in four
 * languages, as immutable record instances. The property initializers form the English set. Ru, Ka
 * and Tr are built with object initializers that override those defaults, so any property a locale
 * leaves out shows its English text. For maps a language code to one of the four shared static
 * instances, and callers get the same object every time. Every property is init-only, so callers
 * cannot change a shared set, though a record `with` expression can derive an adjusted copy.
 */
namespace DravaTra.App.Session;

/// <summary>
/// Тексты операций с фискальной кассой и банковским терминалом.
/// Английский набор — по умолчанию; русский, грузинский и турецкий
/// выбираются по коду языка (<see cref="For"/>).
/// </summary>
public sealed record PosFiscalOpsTexts
{
    /// <summary>
    /// Title and OpenFromShift carry the same English text but are separate properties, so a locale
    /// could word the tab label differently from the heading; in all four sets here the two match.
    /// </summary>
    public string Title { get; init; } = "Cash register & terminal";
    public string KktGroup { get; init; } = "Fiscal cash register";
    public string TerminalGroup { get; init; } = "Card terminal";
    /// <summary>
    /// OpenShift, OpenShiftDone and OpenShiftFailed cover the action and its two definite outcomes;
    /// the separate Unknown text covers the case where the device gave no answer at all.
    /// </summary>
    public string OpenShift { get; init; } = "Open shift on the cash register";
    public string OpenShiftDone { get; init; } = "The cash register shift is open";
    public string OpenShiftFailed { get; init; } = "Could not open the cash register shift";
    /// <summary>
    /// Unknown joins two literals into one constant string, and the trailing space after the first
    /// sentence is what separates the two sentences; each translation keeps that space as well.
    /// </summary>
    public string Unknown { get; init; } =
        "The device did not answer — it is unknown whether the operation went through. " +
        "Check the register tape or the terminal before repeating.";
    /// <summary>
    /// NoRoute, NeedPosEdit, NeedVoid, NeedCashOutApproval, OldBridge and StationManaged start
    /// lowercase and end without a period, unlike the full sentence in NoLocation; the Russian and
    /// Turkish sets keep the same shape, and the Georgian set keeps the missing period.
    /// </summary>
    public string NoRoute { get; init; } = "the command did not leave: no bridge on this computer and no internet connection";
    /// <summary>
    /// The parenthesized path shows where the location is chosen, and each locale translates it
    /// along with the rest of the sentence.
    /// </summary>
    public string NoLocation { get; init; } = "Choose the location of this register first (Shift → location).";
    /// <summary>
    /// NeedPosEdit names the missing permission in parentheses, while NeedVoid and
    /// NeedCashOutApproval instead tell the user to call a manager.
    /// </summary>
    public string NeedPosEdit { get; init; } = "your role cannot change the register (Register — edit)";
    public string NeedVoid { get; init; } = "your role cannot refund or void — ask a manager";

    /// <summary>Отказ: сумма выемки больше лимита должности.</summary>
    public string NeedCashOutApproval { get; init; } = "the amount is above your cash-out limit — ask a manager";

    /// <summary>Мост точки старше этой кассы.</summary>
    public string OldBridge { get; init; } = "the bridge at the location is older than this register — update Garvora Hardware Bridge";

    /// <summary>Отказ: деньги этой точки ведёт кассовая станция.</summary>
    public string StationManaged { get; init; } = "money at this location is handled by the register station";

    /// <summary>Заголовок подтверждения выемки наличных из кассы.</summary>
    public string CashOutApproval { get; init; } = "Cash out from the cash register";

    /// <summary>Название вкладки.</summary>
    public string OpenFromShift { get; init; } = "Cash register & terminal";

    /// <summary>Подпись «что делать».</summary>
    public string Fix { get; init; } = "What to do";

    // --- возврат на карту ---
    public string CardRefundTitle { get; init; } = "Refund to the card?";
    /// <summary>Тело подтверждения; {amount} — сумма.</summary>
    public string CardRefundBody { get; init; } = "The terminal will return {amount} to the guest's card. A card refund cannot be undone.";
    /// <summary>
    /// CardRefundOk is the action label that goes with CardRefundTitle and CardRefundBody.
    /// </summary>
    public string CardRefundOk { get; init; } = "Refund to card";
    /// <summary>
    /// CardRefundFailed covers the definite case: the terminal refused, so the refund was not
    /// recorded. The uncertain case has its own title and body below, because the user must check
    /// the terminal before choosing what to do.
    /// </summary>
    public string CardRefundFailed { get; init; } = "The terminal did not refund — the refund was not recorded";
    public string CardRefundUnknownTitle { get; init; } = "The terminal did not confirm the refund";
    /// <summary>
    /// The body offers two ways forward: cancel and retry, or record by hand, which matches
    /// CardRefundManual. It tells the user that a repeat will not refund twice, so the refund path
    /// must keep that promise for this wording to stay true.
    /// </summary>
    public string CardRefundUnknownBody { get; init; } =
        "The terminal did not answer — it is unknown whether the money went back to the card. " +
        "Check on the terminal. If it did not — cancel and try again " +
        "(a repeat will not refund twice). Record the refund without the terminal " +
        "only if the money was returned by hand.";
    /// <summary>
    /// This is the label for recording without the terminal, which the body above allows only when
    /// the money was returned by hand.
    /// </summary>
    public string CardRefundManual { get; init; } = "Record without terminal";

    // --- отмена списания на терминале ---
    public string RecoveryVoid { get; init; } = "Void the charge on the terminal";
    public string RecoveryVoidConfirm { get; init; } = "Void this charge on the terminal? The money goes back to the card.";
    /// <summary>
    /// The void texts follow the same split as the refund texts. A definite refusal sends the user
    /// to refund on the terminal, while an unconfirmed void says the charge entry stays in the
    /// journal.
    /// </summary>
    public string RecoveryVoidFailed { get; init; } = "The terminal did not void the charge — refund it on the terminal";
    public string RecoveryVoidUnknown { get; init; } = "The terminal did not confirm the void — check it on the terminal; the charge stays in the journal";
    /// <summary>
    /// RecoveryVoidDone is the only success message in the void set; it repeats the point from
    /// RecoveryVoidConfirm that the money goes back to the card.
    /// </summary>
    public string RecoveryVoidDone { get; init; } = "The charge was voided — the money goes back to the card";

    /// <summary>
    /// For keeps the part of the code before the first '-' or '_' and lowercases it with the
    /// invariant culture, so the result does not depend on the current culture. For example,
    /// "ru-RU" becomes "ru" and picks Ru, "KA_GE" becomes "ka" and picks Ka, and null is read as
    /// "en". Any other code, such as "pt-BR", becomes "pt", hits the default arm and returns En
    /// rather than failing.
    /// </summary>
    public static PosFiscalOpsTexts For(string lang)
        =>
            (lang ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
            {
                "ru" => Ru,
                "ka" => Ka,
                "tr" => Tr,
                _ => En,
            };

    /// <summary>
    /// En takes every property initializer unchanged, so it is both the English set and the
    /// fallback that For returns for any code it does not recognise.
    /// </summary>
    public static readonly PosFiscalOpsTexts En = new();

    /// <summary>
    /// Ru sets all 29 properties, as do Ka and Tr, so none of them shows English text today. A
    /// property added to the record needs a line in all three initializers, or those locales will
    /// show its English default.
    /// </summary>
    public static readonly PosFiscalOpsTexts Ru = new()
    {
        Title = "Касса и терминал",
        KktGroup = "Фискальная касса",
        TerminalGroup = "Банковский терминал",
        OpenShift = "Открыть смену на кассе",
        OpenShiftDone = "Смена на кассе открыта",
        OpenShiftFailed = "Не удалось открыть смену на кассе",
        Unknown =
            "Устройство не ответило — неизвестно, прошла ли операция. " +
            "Посмотрите на ленту кассы или на терминал, прежде чем повторять.",
        NoRoute = "команда не ушла: на этом компьютере нет моста, а связи с интернетом нет",
        NoLocation = "Сначала выберите точку этой кассы (Смена → точка).",
        NeedPosEdit = "вашей должности нельзя менять кассу (Касса — изменение)",
        NeedVoid = "вашей должности нельзя делать возврат и отмену — позовите старшего",
        NeedCashOutApproval = "сумма больше вашего лимита выемки — позовите старшего",
        OldBridge = "мост точки старше этой кассы — обновите Garvora Hardware Bridge",
        StationManaged = "деньги этой точки ведёт кассовая станция",
        CashOutApproval = "Изъятие наличных из кассы",
        OpenFromShift = "Касса и терминал",
        Fix = "Что делать",
        CardRefundTitle = "Вернуть деньги на карту?",
        CardRefundBody = "Терминал вернёт {amount} на карту гостя. Отменить возврат на карту нельзя.",
        CardRefundOk = "Вернуть на карту",
        CardRefundFailed = "Терминал не вернул деньги — возврат не записан",
        CardRefundUnknownTitle = "Терминал не подтвердил возврат",
        CardRefundUnknownBody =
            "Терминал не ответил — неизвестно, вернулись ли деньги на карту. " +
            "Проверьте на терминале. Если не вернулись — отмените и повторите " +
            "(повтор не вернёт деньги дважды). Провести возврат без терминала — " +
            "только если деньги вернули вручную.",
        CardRefundManual = "Провести без терминала",
        RecoveryVoid = "Отменить списание на терминале",
        RecoveryVoidConfirm = "Отменить это списание на терминале? Деньги вернутся на карту.",
        RecoveryVoidFailed = "Терминал не отменил списание — сделайте возврат на терминале",
        RecoveryVoidUnknown = "Терминал не подтвердил отмену — проверьте на терминале; запись о списании остаётся",
        RecoveryVoidDone = "Списание отменено — деньги вернутся на карту",
    };

    /// <summary>
    /// Georgian has no letter case, so here the clause convention shows only as the missing final
    /// period. The {amount} token takes a suffix directly, as in "{amount}-ს", so whatever fills it
    /// becomes part of the inflected word.
    /// </summary>
    public static readonly PosFiscalOpsTexts Ka = new()
    {
        Title = "სალარო და ტერმინალი",
        KktGroup = "ფისკალური სალარო",
        TerminalGroup = "საბანკო ტერმინალი",
        OpenShift = "ცვლის გახსნა სალაროზე",
        OpenShiftDone = "სალაროს ცვლა გახსნილია",
        OpenShiftFailed = "სალაროს ცვლის გახსნა ვერ მოხერხდა",
        Unknown =
            "მოწყობილობამ არ უპასუხა — უცნობია, შესრულდა თუ არა ოპერაცია. " +
            "გამეორებამდე შეამოწმეთ სალაროს ლენტი ან ტერმინალი.",
        NoRoute = "ბრძანება არ გაიგზავნა: ამ კომპიუტერზე ხიდი არ არის და ინტერნეტთან კავშირიც არ არის",
        NoLocation = "ჯერ აირჩიეთ ამ სალაროს ობიექტი (ცვლა → ობიექტი).",
        NeedPosEdit = "თქვენს თანამდებობას არ შეუძლია სალაროს შეცვლა (სალარო — ცვლილება)",
        NeedVoid = "თქვენს თანამდებობას არ შეუძლია დაბრუნება და გაუქმება — მოიწვიეთ უფროსი",
        NeedCashOutApproval = "თანხა აღემატება თქვენს გატანის ლიმიტს — მოიწვიეთ უფროსი",
        OldBridge = "ობიექტის ხიდი ამ სალაროზე ძველია — განაახლეთ Garvora Hardware Bridge",
        StationManaged = "ამ ობიექტის ფულს სალაროს სადგური მართავს",
        CashOutApproval = "ნაღდი ფულის გატანა სალაროდან",
        OpenFromShift = "სალარო და ტერმინალი",
        Fix = "რა გავაკეთოთ",
        CardRefundTitle = "თანხა ბარათზე დავაბრუნოთ?",
        CardRefundBody = "ტერმინალი სტუმრის ბარათზე დააბრუნებს {amount}-ს. ბარათზე დაბრუნების გაუქმება შეუძლებელია.",
        CardRefundOk = "ბარათზე დაბრუნება",
        CardRefundFailed = "ტერმინალმა თანხა არ დააბრუნა — დაბრუნება არ ჩაიწერა",
        CardRefundUnknownTitle = "ტერმინალმა დაბრუნება არ დაადასტურა",
        CardRefundUnknownBody =
            "ტერმინალმა არ უპასუხა — უცნობია, დაბრუნდა თუ არა თანხა ბარათზე. " +
            "შეამოწმეთ ტერმინალზე. თუ არ დაბრუნდა — გააუქმეთ და გაიმეორეთ " +
            "(გამეორება თანხას ორჯერ არ დააბრუნებს). დაბრუნება ტერმინალის გარეშე " +
            "გაატარეთ მხოლოდ მაშინ, თუ თანხა ხელით დააბრუნეთ.",
        CardRefundManual = "გატარება ტერმინალის გარეშე",
        RecoveryVoid = "ტერმინალზე ჩამოჭრის გაუქმება",
        RecoveryVoidConfirm = "გავაუქმოთ ეს ჩამოჭრა ტერმინალზე? თანხა ბარათზე დაბრუნდება.",
        RecoveryVoidFailed = "ტერმინალმა ჩამოჭრა ვერ გააუქმა — თანხა ტერმინალზე დააბრუნეთ",
        RecoveryVoidUnknown = "ტერმინალმა გაუქმება არ დაადასტურა — შეამოწმეთ ტერმინალზე; ჩამოჭრის ჩანაწერი რჩება",
        RecoveryVoidDone = "ჩამოჭრა გაუქმდა — თანხა ბარათზე დაბრუნდება",
    };

    /// <summary>
    /// In Turkish the {amount} token comes early and is followed by "tutarını", so the token's
    /// position differs from locale to locale and code filling it cannot assume a fixed place. The
    /// bridge product name stays in its original form here too, with only a Turkish suffix after an
    /// apostrophe.
    /// </summary>
    public static readonly PosFiscalOpsTexts Tr = new()
    {
        Title = "Yazar kasa ve terminal",
        KktGroup = "Mali yazar kasa",
        TerminalGroup = "Kart terminali",
        OpenShift = "Yazar kasada vardiya aç",
        OpenShiftDone = "Yazar kasa vardiyası açıldı",
        OpenShiftFailed = "Yazar kasa vardiyası açılamadı",
        Unknown =
            "Cihaz yanıt vermedi — işlemin gerçekleşip gerçekleşmediği bilinmiyor. " +
            "Tekrarlamadan önce kasa rulosuna veya terminale bakın.",
        NoRoute = "komut gitmedi: bu bilgisayarda köprü yok ve internet bağlantısı yok",
        NoLocation = "Önce bu kasanın şubesini seçin (Vardiya → şube).",
        NeedPosEdit = "rolünüz kasayı değiştiremez (Kasa — düzenleme)",
        NeedVoid = "rolünüz iade ve iptal yapamaz — bir yönetici çağırın",
        NeedCashOutApproval = "tutar para çekme limitinizi aşıyor — bir yönetici çağırın",
        OldBridge = "şubedeki köprü bu kasadan eski — Garvora Hardware Bridge'i güncelleyin",
        StationManaged = "bu şubenin parasını kasa istasyonu yönetiyor",
        CashOutApproval = "Yazar kasadan nakit çekme",
        OpenFromShift = "Yazar kasa ve terminal",
        Fix = "Ne yapmalı",
        CardRefundTitle = "Para karta iade edilsin mi?",
        CardRefundBody = "Terminal {amount} tutarını misafirin kartına iade edecek. Karta iade geri alınamaz.",
        CardRefundOk = "Karta iade et",
        CardRefundFailed = "Terminal parayı iade etmedi — iade kaydedilmedi",
        CardRefundUnknownTitle = "Terminal iadeyi onaylamadı",
        CardRefundUnknownBody =
            "Terminal yanıt vermedi — paranın karta dönüp dönmediği bilinmiyor. " +
            "Terminalden kontrol edin. Dönmediyse iptal edip yeniden deneyin " +
            "(tekrar, parayı iki kez iade etmez). İadeyi terminalsiz yalnızca para " +
            "elden geri verildiyse kaydedin.",
        CardRefundManual = "Terminalsiz kaydet",
        RecoveryVoid = "Çekimi terminalde iptal et",
        RecoveryVoidConfirm = "Bu çekim terminalde iptal edilsin mi? Para karta iade edilir.",
        RecoveryVoidFailed = "Terminal çekimi iptal etmedi — terminalden iade edin",
        RecoveryVoidUnknown = "Terminal iptali onaylamadı — terminalde kontrol edin; çekim kaydı kalıyor",
        RecoveryVoidDone = "Çekim iptal edildi — para karta iade edilir",
    };
}
