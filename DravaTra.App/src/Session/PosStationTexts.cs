/*
 * Holds the pairing panel's strings as immutable record instances. En takes every value from the
 * property initializers, while Ru and Ka override them through object initializers. Callers pick a
 * bundle with ForLocale and then either read plain labels or call small helpers that fill one
 * brace token by ordinal replacement. Reason and Notice switch on exact strings to turn station
 * codes and event keys into text. OutcomeLine combines a command's status with Reason to build its
 * result line.
 */
using System.Globalization;

namespace DravaTra.App.Session;

/// <summary>
/// The pairing panel's own strings, in English, Russian and Georgian.
/// <para>
/// Station error codes get one localized line per code, never the raw string.
/// A code this build does not know renders as «Error: {code}», so a newer
/// station still answers with its own code.
/// </para>
/// </summary>
public sealed record PosStationTexts
{
    /// <summary>
    /// Built with no initializer, so every property keeps its English default from the declarations
    /// below. ForLocale also returns this instance for any language it does not recognise,
    /// including a null or empty locale.
    /// </summary>
    public static readonly PosStationTexts En = new();

    /// <summary>
    /// Each property set here replaces the English default through its init accessor, and a
    /// property left out would show English. Brace tokens must stay exactly as in English, because
    /// the helpers find them with ordinal Replace and leave the text unchanged if the token is
    /// altered.
    /// </summary>
    public static readonly PosStationTexts Ru = new()
    {
        Title = "Телефоны и станция",
        Open = "Подключить телефон",
        BarConnected = "Станция: подключено устройств — {n}",
        BarPending = "Телефон ждёт вашего подтверждения",
        Check = "Посмотреть",

        ModeOff = "Режим станции на Garvora Bridge этого ПК выключен — телефоны к этой кассе не подключаются.",
        ModeNoBridge = "Garvora Bridge на этом ПК не запущен.",
        ServiceNote = "Служба моста работает и при закрытом окне или закрытой кассе: подключённые телефоны продолжают отправлять заказы.",
        QrFor = "Код для",
        AppWaiter = "Официанта",
        AppPos = "Кассы",
        ScanHint = "Откройте приложение Garvora на телефоне и отсканируйте код. Код срабатывает один раз, только в сети заведения, паролей в нём нет.",
        QrExpiresIn = "Действует ещё {s} с",
        QrScanned = "Отсканирован — подтвердите телефон ниже",
        QrPreparing = "Готовим код…",
        NewQr = "Новый код",

        PendingTitle = "Ждут вашего подтверждения",
        PendingCode = "Код {code}",
        CodeHint = "Проверьте, что на телефоне тот же код. Подтверждение подключает только устройство — сотрудник всё равно входит своим PIN.",
        UnnamedPhone = "Телефон",
        Confirm = "Подтвердить",
        Decline = "Отклонить",

        DevicesTitle = "Подключённые устройства",
        NoDevices = "Устройств пока нет",
        SignedIn = "Вошёл: {actor}",
        NobodySignedIn = "Никто не вошёл",
        TrustedUntil = "до {time}",
        NotTrusted = "Подключение истекло — нужен новый код",
        ThisPos = "Эта касса",
        Revoke = "Отключить",
        RevokeAsk = "Отключить «{name}»? Устройство сразу перестанет работать со станцией, для возврата понадобится новый код.",

        OutcomeTitle = "Исход команды",
        OutcomeHint = "Идентификатор команды (opId)",
        OutcomeCheck = "Проверить",
        OutcomeCommitted = "Принято станцией",
        OutcomeRejected = "Отклонено: {reason}",
        OutcomeConflict = "Конфликт: {reason}",

        PairSelf = "Подключить эту кассу к станции",
        PairedSelf = "Эта касса подключена к станции",

        Close = "Закрыть",
        NoticeConfirmed = "Телефон подключён",
        NoticeDeclined = "Отклонено",
        NoticeRevoked = "Устройство отключено",
        NoticePaired = "Касса подключена",

        RUnreachable = "Garvora Bridge на этом ПК не отвечает.",
        RDisabled = "Режим станции на этом мосту выключен.",
        RCodeMismatch = "Код не совпадает с кодом на телефоне.",
        RTokenExpired = "Срок кода истёк — покажите новый.",
        RTokenUsed = "Этот код уже использовал другой телефон.",
        RDeclined = "Подключение отклонено.",
        RNotProvisioned = "Станция ещё не подготовлена: мосту нужно один раз выйти в сеть с учёткой этого заведения.",
        RForbidden = "Вашей роли это действие не разрешено.",
        RSignIn = "Сначала войдите на станции на этой кассе: телефон официанта подтверждает сотрудник.",
        RDeviceLimit = "К станции подключено слишком много устройств.",
        RStorage = "Станция не может записать на диск — проверьте свободное место и повторите.",
        RStationManaged = "Этот заказ ведёт станция: меняйте его через станцию, а не напрямую в облаке.",
        RUnknownEntity = "У станции нет такой команды — она не записана.",
        RRevoked = "Устройство отключено — нужен новый код.",
        ROther = "Ошибка: {code}",
    };

    /// <summary>
    /// Follows the same pattern as Ru: values are overridden through init accessors, anything not
    /// listed stays English, and tokens are kept verbatim. In TrustedUntil the token comes before a
    /// suffix, which works because Until replaces the token wherever it sits.
    /// </summary>
    public static readonly PosStationTexts Ka = new()
    {
        Title = "ტელეფონები და სადგური",
        Open = "ტელეფონის დაკავშირება",
        BarConnected = "სადგური: დაკავშირებული მოწყობილობები — {n}",
        BarPending = "ტელეფონი თქვენს დადასტურებას ელოდება",
        Check = "ნახვა",

        ModeOff = "ამ კომპიუტერის Garvora Bridge-ზე სადგურის რეჟიმი გამორთულია — ტელეფონები ამ სალაროს ვერ დაუკავშირდება.",
        ModeNoBridge = "ამ კომპიუტერზე Garvora Bridge არ არის გაშვებული.",
        ServiceNote = "ხიდის სერვისი მუშაობს მაშინაც, როცა ეს ფანჯარა ან სალარო დახურულია: დაკავშირებული ტელეფონები შეკვეთებს აგრძელებენ.",
        QrFor = "კოდი",
        AppWaiter = "მიმტანისთვის",
        AppPos = "სალაროსთვის",
        ScanHint = "გახსენით Garvora აპლიკაცია ტელეფონზე და დაასკანერეთ კოდი. კოდი ერთჯერადია, მუშაობს მხოლოდ დაწესებულების ქსელში და პაროლებს არ შეიცავს.",
        QrExpiresIn = "მოქმედებს კიდევ {s} წმ",
        QrScanned = "დასკანერებულია — დაადასტურეთ ტელეფონი ქვემოთ",
        QrPreparing = "კოდს ვამზადებთ…",
        NewQr = "ახალი კოდი",

        PendingTitle = "ელოდება თქვენს დადასტურებას",
        PendingCode = "კოდი {code}",
        CodeHint = "შეამოწმეთ, რომ ტელეფონზე იგივე კოდია. დადასტურება მხოლოდ მოწყობილობას აკავშირებს — თანამშრომელი მაინც თავისი PIN-ით შედის.",
        UnnamedPhone = "ტელეფონი",
        Confirm = "დადასტურება",
        Decline = "უარყოფა",

        DevicesTitle = "დაკავშირებული მოწყობილობები",
        NoDevices = "მოწყობილობები ჯერ არ არის",
        SignedIn = "შესულია: {actor}",
        NobodySignedIn = "არავინ შესულა",
        TrustedUntil = "{time}-მდე",
        NotTrusted = "კავშირის ვადა ამოიწურა — საჭიროა ახალი კოდი",
        ThisPos = "ეს სალარო",
        Revoke = "გათიშვა",
        RevokeAsk = "გავთიშოთ «{name}»? მოწყობილობა მაშინვე შეწყვეტს სადგურთან მუშაობას, დასაბრუნებლად ახალი კოდი დაგჭირდებათ.",

        OutcomeTitle = "ბრძანების შედეგი",
        OutcomeHint = "ბრძანების იდენტიფიკატორი (opId)",
        OutcomeCheck = "შემოწმება",
        OutcomeCommitted = "სადგურმა მიიღო",
        OutcomeRejected = "უარყოფილია: {reason}",
        OutcomeConflict = "კონფლიქტი: {reason}",

        PairSelf = "ამ სალაროს დაკავშირება სადგურთან",
        PairedSelf = "ეს სალარო სადგურთან არის დაკავშირებული",

        Close = "დახურვა",
        NoticeConfirmed = "ტელეფონი დაკავშირდა",
        NoticeDeclined = "უარყოფილია",
        NoticeRevoked = "მოწყობილობა გაითიშა",
        NoticePaired = "სალარო დაკავშირდა",

        RUnreachable = "ამ კომპიუტერზე Garvora Bridge არ პასუხობს.",
        RDisabled = "ამ ხიდზე სადგურის რეჟიმი გამორთულია.",
        RCodeMismatch = "კოდი არ ემთხვევა ტელეფონის კოდს.",
        RTokenExpired = "კოდის ვადა ამოიწურა — აჩვენეთ ახალი.",
        RTokenUsed = "ეს კოდი უკვე გამოიყენა სხვა ტელეფონმა.",
        RDeclined = "კავშირი უარყოფილია.",
        RNotProvisioned = "სადგური ჯერ არ არის მომზადებული: ხიდი ერთხელ უნდა დაუკავშირდეს ინტერნეტს ამ დაწესებულების ანგარიშით.",
        RForbidden = "თქვენს როლს ეს მოქმედება არ აქვს ნებადართული.",
        RSignIn = "ჯერ შედით სადგურზე ამ სალაროდან: ოფიციანტის ტელეფონს თანამშრომელი ადასტურებს.",
        RDeviceLimit = "სადგურთან ძალიან ბევრი მოწყობილობაა დაკავშირებული.",
        RStorage = "სადგური დისკზე ვერ წერს — შეამოწმეთ თავისუფალი ადგილი და გაიმეორეთ.",
        RStationManaged = "ამ შეკვეთას სადგური მართავს: შეცვალეთ სადგურის მეშვეობით და არა პირდაპირ ღრუბელში.",
        RUnknownEntity = "სადგურს ასეთი ბრძანება არ აქვს — ის არ ჩაწერილა.",
        RRevoked = "მოწყობილობა გათიშულია — საჭიროა ახალი კოდი.",
        ROther = "შეცდომა: {code}",
    };

    /// <summary>
    /// The properties are init-only, so the shared static bundles cannot change after construction.
    /// A variant can still be derived with a record with-expression, which carries over the values
    /// it does not set.
    /// </summary>
    public string Title { get; init; } = "Phones and the station";
    public string Open { get; init; } = "Connect a phone";
    /// <summary>
    /// Read directly, this still contains the literal {n}; Connected substitutes the count.
    /// </summary>
    public string BarConnected { get; init; } = "Station: devices connected — {n}";
    public string BarPending { get; init; } = "A phone is waiting for your confirmation";
    public string Check { get; init; } = "Review";

    public string ModeOff { get; init; } = "Station mode is off on this PC's Garvora Bridge — phones cannot connect to this POS.";
    public string ModeNoBridge { get; init; } = "Garvora Bridge is not running on this PC.";
    public string ServiceNote { get; init; } = "The bridge service keeps working when this window or the POS is closed: connected phones keep sending orders.";
    public string QrFor { get; init; } = "Code for";
    public string AppWaiter { get; init; } = "Waiter";
    public string AppPos { get; init; } = "POS";
    public string ScanHint { get; init; } = "Open the Garvora app on the phone and scan the code. The code works once, only in this venue's network, and carries no passwords.";
    /// <summary>
    /// ExpiresIn fills this template. The unit stays in the template, so each language can order
    /// the number and unit its own way.
    /// </summary>
    public string QrExpiresIn { get; init; } = "Expires in {s} s";
    public string QrScanned { get; init; } = "Scanned — confirm the phone below";
    public string QrPreparing { get; init; } = "Preparing the code…";
    public string NewQr { get; init; } = "New code";

    public string PendingTitle { get; init; } = "Waiting for your confirmation";
    /// <summary>
    /// Shares the {code} token name with ROther, but CodeOf fills this one and Reason fills that
    /// one.
    /// </summary>
    public string PendingCode { get; init; } = "Code {code}";
    public string CodeHint { get; init; } = "Make sure the phone shows the same code. Confirming connects the device only — the employee still signs in with their PIN.";
    public string UnnamedPhone { get; init; } = "Phone";
    public string Confirm { get; init; } = "Confirm";
    public string Decline { get; init; } = "Decline";

    public string DevicesTitle { get; init; } = "Connected devices";
    public string NoDevices { get; init; } = "No devices yet";
    public string SignedIn { get; init; } = "Signed in: {actor}";
    public string NobodySignedIn { get; init; } = "Nobody signed in";
    public string TrustedUntil { get; init; } = "until {time}";
    public string NotTrusted { get; init; } = "Connection expired — scan a new code";
    public string ThisPos { get; init; } = "This POS";
    public string Revoke { get; init; } = "Revoke";
    /// <summary>
    /// RevokeQuestion fills this template. Replace makes a single pass, so a device name that
    /// itself contains a brace token is inserted as it is and not expanded again.
    /// </summary>
    public string RevokeAsk { get; init; } = "Revoke «{name}»? The device stops working with the station at once and will need a new code.";

    public string OutcomeTitle { get; init; } = "Command result";
    public string OutcomeHint { get; init; } = "Command id (opId)";
    public string OutcomeCheck { get; init; } = "Check";
    /// <summary>
    /// OutcomeLine returns this text only when the status is exactly "committed", and it ignores
    /// the reason code in that case.
    /// </summary>
    public string OutcomeCommitted { get; init; } = "Accepted by the station";
    /// <summary>
    /// OutcomeLine uses this for every status other than "committed" and "conflict", including null
    /// or misspelled ones. Status "rejected" with code "device_limit" gives "Rejected: Too many
    /// devices are connected to the station." A null or empty code leaves nothing after the colon.
    /// </summary>
    public string OutcomeRejected { get; init; } = "Rejected: {reason}";
    public string OutcomeConflict { get; init; } = "Conflict: {reason}";

    public string PairSelf { get; init; } = "Connect this POS to the station";
    public string PairedSelf { get; init; } = "This POS is connected to the station";

    /// <summary>
    /// Notice maps the exact lowercase keys confirmed, declined, revoked and paired to the four
    /// texts below. Any other key, including null or different casing, yields an empty string.
    /// </summary>
    public string Close { get; init; } = "Close";
    public string NoticeConfirmed { get; init; } = "Phone connected";
    public string NoticeDeclined { get; init; } = "Declined";
    public string NoticeRevoked { get; init; } = "Device revoked";
    public string NoticePaired { get; init; } = "This POS is connected";

    /// <summary>
    /// Reason maps both "unreachable" and "no_bridge" to this text, so the user sees the same line
    /// for either code.
    /// </summary>
    public string RUnreachable { get; init; } = "Garvora Bridge does not respond on this PC.";
    public string RDisabled { get; init; } = "Station mode is off on this bridge.";
    public string RCodeMismatch { get; init; } = "The code does not match the phone.";
    public string RTokenExpired { get; init; } = "The code has expired — show a new one.";
    public string RTokenUsed { get; init; } = "This code was already used by another phone.";
    public string RDeclined { get; init; } = "The connection was declined.";
    public string RNotProvisioned { get; init; } = "The station is not prepared yet: the bridge must go online once with this venue's account.";
    public string RForbidden { get; init; } = "Your role is not allowed to do this.";
    public string RSignIn { get; init; } = "Sign in to the station on this POS first: a waiter's phone is confirmed by an employee.";
    public string RDeviceLimit { get; init; } = "Too many devices are connected to the station.";
    public string RStorage { get; init; } = "The station cannot write to disk — check free space and try again.";
    public string RStationManaged { get; init; } = "This order is run by the station: change it through the station, not directly in the cloud.";
    public string RUnknownEntity { get; init; } = "The station has no such command — it was not recorded.";
    public string RRevoked { get; init; } = "The device was revoked — it needs a new code.";
    /// <summary>
    /// Reason substitutes the raw code here for any non-empty code not in its table, so "timeout"
    /// becomes "Error: timeout". Matching is exact and case-sensitive, so "Device_Limit" also lands
    /// here rather than on RDeviceLimit. Null and empty codes return an empty string before
    /// reaching this.
    /// </summary>
    public string ROther { get; init; } = "Error: {code}";

    /// <summary>The localized text for a station reason code; «Error: {code}» for an unknown one.</summary>
    public string Reason(string code) => code switch
    {
        null or "" => "",
        "unreachable" or "no_bridge" => RUnreachable,
        "station_disabled" => RDisabled,
        "pair_code_mismatch" => RCodeMismatch,
        "pair_token_expired" => RTokenExpired,
        "pair_token_used" => RTokenUsed,
        "pair_declined" => RDeclined,
        "not_provisioned" => RNotProvisioned,
        "forbidden_scope" => RForbidden,
        "staff_session_required" => RSignIn,
        "device_limit" => RDeviceLimit,
        "storage_unavailable" => RStorage,
        "station_managed" => RStationManaged,
        "unknown_entity" => RUnknownEntity,
        "device_revoked" => RRevoked,
        _ => ROther.Replace("{code}", code, StringComparison.Ordinal),
    };

    /// <summary>The localized notice for an event key; empty for an unknown one.</summary>
    public string Notice(string key) => key switch
    {
        "confirmed" => NoticeConfirmed,
        "declined" => NoticeDeclined,
        "revoked" => NoticeRevoked,
        "paired" => NoticePaired,
        _ => "",
    };

    /// <summary>
    /// Uses the invariant culture, so the count is plain digits whatever the thread culture is;
    /// Connected(3) gives "Station: devices connected — 3". Negative values are not rejected and
    /// appear with a minus sign.
    /// </summary>
    public string Connected(int n) => BarConnected.Replace("{n}", n.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);

    /// <summary>
    /// Formats the seconds the same invariant way, so ExpiresIn(45) gives "Expires in 45 s". The
    /// value is not clamped, so a caller passing a negative remainder sees a negative number.
    /// </summary>
    public string ExpiresIn(long s) => QrExpiresIn.Replace("{s}", s.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);

    /// <summary>
    /// Inserts the pairing code exactly as given; string.Replace treats a null replacement as
    /// empty, so CodeOf(null) gives "Code ".
    /// </summary>
    public string CodeOf(string code) => PendingCode.Replace("{code}", code, StringComparison.Ordinal);

    public string SignedInAs(string actor) => SignedIn.Replace("{actor}", actor, StringComparison.Ordinal);

    /// <summary>
    /// The time arrives already formatted as a string, so its format and culture come from the
    /// caller and not from this bundle.
    /// </summary>
    public string Until(string time) => TrustedUntil.Replace("{time}", time, StringComparison.Ordinal);

    public string RevokeQuestion(string name) => RevokeAsk.Replace("{name}", name, StringComparison.Ordinal);

    /// <summary>One line for a returned command outcome.</summary>
    public string OutcomeLine(StationOutcome o) => o.Status switch
    {
        "committed" => OutcomeCommitted,
        "conflict" => OutcomeConflict.Replace("{reason}", Reason(o.Code), StringComparison.Ordinal),
        _ => OutcomeRejected.Replace("{reason}", Reason(o.Code), StringComparison.Ordinal),
    };

    /// <summary>The bundle for a BCP-47 code, falling back to English.</summary>
    public static PosStationTexts ForLocale(string locale)
    {
        // A null locale counts as English. Only the text before the first hyphen or underscore is
        // used, lowercased with invariant rules, so "ru-RU" and "RU_ru" both give "ru".
        // Surrounding spaces are not trimmed, so " ru" does not match.
        var lang = (locale ?? "en").Split('-', '_')[0].ToLowerInvariant();
        // Only the language part decides, so "ka-GE" and "ka" both get Ka, and any other language,
        // such as "de", gets En.
        return lang == "ru" ? Ru : lang == "ka" ? Ka : En;
    }
}
