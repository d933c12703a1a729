/*
 * Holds the wording for the station service panel, with English as the property defaults and
 * Russian and Georgian as prebuilt tables. ForLocale picks a table from the language part of a
 * locale tag. Reason then turns a status code into a sentence from that table's ReasonTexts.
 * Placeholders such as {addr}, {mb}, {ssid} and {pct} are left in the strings; nothing in this
 * type fills them in. The Russian and Georgian tables are single static instances shared by every
 * caller, while English is built fresh on each ForLocale call.
 */
namespace DravaTra.App.Companions;

/// <summary>
/// Hall-worker wording for the station service panel. No enum names or
/// backend strings — this is what a waiter has to read between orders.
/// </summary>
public sealed record ServiceStatusTexts
{
    /// <summary>
    /// These initializers are the English fallback. The Ru and Ka initializers below set every
    /// property explicitly, so a text property added here shows English in those locales until it
    /// is also set there.
    /// </summary>
    public string Title { get; init; } = "Station service";
    public string Off { get; init; } = "Station mode is off on this PC.";
    public string NoBridge { get; init; } =
        "Garvora Bridge is not responding on this PC — phones cannot reach the station.";
    public string Ok { get; init; } = "The station is accepting orders from phones.";
    public string Degraded { get; init; } = "The station is working, but something needs attention:";
    public string Stopped { get; init; } =
        "The station has stopped accepting orders and payments. Saved orders are safe; "
        + "phones keep unsent changes.";
    public string MoneyStopped { get; init; } = "Payments are paused at the station. Orders are still accepted.";
    public string Fenced { get; init; } =
        "The station is locked on this PC: orders and payments are paused until a person here accepts it.";
    public string Adopt { get; init; } = "Accept the station on this PC";

    public string AdoptConfirm { get; init; } =
        "Do this only if the previous station PC is switched off for good. "
        + "Phones will reload the station state; unfinished payments must be reconciled first.";

    /// <summary>
    /// The {addr} token is returned as is by this type, and every locale keeps the same token name.
    /// </summary>
    public string Address { get; init; } = "Station address in the venue network: {addr}";

    public string ServiceNote { get; init; } =
        "The bridge service keeps working when the POS window is closed.";

    public string FirewallHint { get; init; } =
        "Allow the station port for the local network only (run as administrator):";

    /// <summary>
    /// code → one sentence. Unknown codes pass through as the raw code so a
    /// newer bridge never shows a blank line.
    /// </summary>
    public Dictionary<string, string> ReasonTexts { get; init; } = new()
    {
        ["disk_full"] = "Disk is full ({mb} MB free): the station refuses new changes until space is freed.",
        ["disk_low"] = "Little disk space left ({mb} MB): free up space before the shift.",
        ["disk_unknown"] = "Could not read free disk space.",
        ["journal_broken"] = "The station journal could not be written to disk: changes are paused until the disk is checked.",
        ["no_lan"] = "This PC has no local network address — phones cannot find the station.",
        ["wifi_weak"] = "Weak Wi-Fi ({ssid}, {pct}%): use a cable or move closer to the access point.",
        ["firewall_unscoped"] = "The firewall has no rule limiting the station port to the local network.",
        ["on_battery"] = "The PC is running on battery.",
        ["sleep_not_blocked"] = "The PC may go to sleep during the shift — check the power settings.",
        ["unclean_shutdown"] = "The previous run ended abruptly (power loss?). Saved orders are intact; check unfinished payments.",
        ["service_unmanaged"] = "The bridge is not running as a service: it will not restart by itself after a failure.",
        ["fenced_moved"] = "The station data was copied from another PC.",
        ["fenced_rollback"] = "An older copy of the station data was restored on this PC.",
        ["fence_unreadable"] = "This PC could not be identified — the station is locked for safety.",
    };

    /// <summary>
    /// Station locale → table.
    /// </summary>
    public static ServiceStatusTexts ForLocale(string? locale)
    {
        // Only the part before the first '-' or '_' counts, lowercased. For example, "ru-RU" gives
        // "ru", "KA_GE" gives "ka", and null becomes "en". An empty string splits into [""], so
        // index 0 always exists and the result falls through to English. "pt-BR" gives "pt", which
        // also falls back to English.
        var head = (locale ?? "en").Split(['-', '_'])[0].ToLowerInvariant();
        // The "ru" and "ka" arms return the same static object on every call, including the same
        // ReasonTexts dictionary instance. The default arm allocates a new English table each
        // time.
        return head switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => new ServiceStatusTexts(),
        };
    }

    /// <summary>
    /// The template comes back with its placeholders still in it, for example "Disk is full ({mb}
    /// MB free): …" for "disk_full" in English. Dictionary.TryGetValue throws ArgumentNullException
    /// for a null key, so callers must pass a non-null code.
    /// </summary>
    public string Reason(string code) =>
        ReasonTexts.TryGetValue(code, out var s) ? s : code;

    /// <summary>
    /// This static readonly field is built once, when the type is first initialized, and is then
    /// reused by every Russian-locale caller. Its ReasonTexts defines the same fourteen codes as
    /// the English default, so no current code falls through to the raw code in Russian.
    /// </summary>
    private static readonly ServiceStatusTexts Ru = new()
    {
        Title = "Служба станции",
        Off = "Режим станции на этом ПК выключен.",
        NoBridge = "Garvora Bridge на этом ПК не отвечает — телефоны не дозовутся до станции.",
        Ok = "Станция принимает заказы с телефонов.",
        Degraded = "Станция работает, но требует внимания:",
        Stopped =
            "Станция перестала принимать заказы и оплату. Сохранённые заказы целы, "
            + "неотправленные изменения ждут на телефонах.",
        MoneyStopped = "Оплата на станции приостановлена. Заказы принимаются.",
        Fenced =
            "Станция на этом ПК заблокирована: заказы и оплата стоят, "
            + "пока человек у этого ПК её не примет.",
        Adopt = "Принять станцию на этом ПК",
        AdoptConfirm =
            "Делайте это, только если прежний ПК станции выключен навсегда. "
            + "Телефоны перечитают состояние станции; незавершённые оплаты сначала сверьте.",
        Address = "Адрес станции в сети заведения: {addr}",
        ServiceNote = "Служба моста продолжает работать, когда окно кассы закрыто.",
        FirewallHint = "Разрешите порт станции только для локальной сети (от имени администратора):",
        ReasonTexts = new()
        {
            ["disk_full"] = "Диск заполнен (свободно {mb} МБ): станция не принимает новые изменения, пока не освободится место.",
            ["disk_low"] = "На диске мало места ({mb} МБ): освободите место до начала смены.",
            ["disk_unknown"] = "Не удалось узнать свободное место на диске.",
            ["journal_broken"] = "Журнал станции не записался на диск: изменения стоят, пока диск не проверят.",
            ["no_lan"] = "У ПК нет адреса в локальной сети — телефоны не найдут станцию.",
            ["wifi_weak"] = "Слабый Wi-Fi ({ssid}, {pct}%): подключите кабель или поставьте ПК ближе к точке доступа.",
            ["firewall_unscoped"] = "В файрволе нет правила, ограничивающего порт станции локальной сетью.",
            ["on_battery"] = "ПК работает от батареи.",
            ["sleep_not_blocked"] = "ПК может уснуть посреди смены — проверьте настройки электропитания.",
            ["unclean_shutdown"] = "Прошлая работа оборвалась (пропало питание?). Сохранённые заказы целы; проверьте незавершённые оплаты.",
            ["service_unmanaged"] = "Мост запущен не как служба: после сбоя он сам не поднимется.",
            ["fenced_moved"] = "Данные станции скопированы с другого ПК.",
            ["fenced_rollback"] = "На этом ПК восстановлена старая копия данных станции.",
            ["fence_unreadable"] = "Не удалось опознать этот ПК — станция заблокирована для безопасности.",
        },
    };

    /// <summary>
    /// The Georgian table follows the Russian pattern: every property is overridden, and it carries
    /// the same fourteen reason codes with the same placeholder names ({mb}, {ssid}, {pct},
    /// {addr}). The same substituted values therefore fit any locale returned by ForLocale.
    /// </summary>
    private static readonly ServiceStatusTexts Ka = new()
    {
        Title = "სადგურის სერვისი",
        Off = "ამ კომპიუტერზე სადგურის რეჟიმი გამორთულია.",
        NoBridge = "Garvora Bridge ამ კომპიუტერზე არ პასუხობს — ტელეფონები სადგურს ვერ დაუკავშირდებიან.",
        Ok = "სადგური იღებს შეკვეთებს ტელეფონებიდან.",
        Degraded = "სადგური მუშაობს, მაგრამ ყურადღებას საჭიროებს:",
        Stopped =
            "სადგურმა შეწყვიტა შეკვეთებისა და გადახდების მიღება. შენახული შეკვეთები "
            + "უსაფრთხოდაა; გაუგზავნელი ცვლილებები ტელეფონებზე ელოდება.",
        MoneyStopped = "სადგურზე გადახდები შეჩერებულია. შეკვეთები მიიღება.",
        Fenced =
            "სადგური ამ კომპიუტერზე დაბლოკილია: შეკვეთები და გადახდები შეჩერებულია, "
            + "სანამ აქ მყოფი ადამიანი არ მიიღებს მას.",
        Adopt = "სადგურის მიღება ამ კომპიუტერზე",
        AdoptConfirm =
            "გააკეთეთ ეს მხოლოდ მაშინ, თუ სადგურის წინა კომპიუტერი სამუდამოდ გამორთულია. "
            + "ტელეფონები სადგურის მდგომარეობას თავიდან წაიკითხავენ; დაუსრულებელი გადახდები ჯერ შეაჯერეთ.",
        Address = "სადგურის მისამართი დაწესებულების ქსელში: {addr}",
        ServiceNote = "ხიდის სერვისი აგრძელებს მუშაობას, როცა სალაროს ფანჯარა დახურულია.",
        FirewallHint = "სადგურის პორტი დაუშვით მხოლოდ ლოკალური ქსელისთვის (ადმინისტრატორის სახელით):",
        ReasonTexts = new()
        {
            ["disk_full"] = "დისკი სავსეა (თავისუფალია {mb} მბ): სადგური ახალ ცვლილებებს არ იღებს, სანამ ადგილი არ გათავისუფლდება.",
            ["disk_low"] = "დისკზე ცოტა ადგილია ({mb} მბ): გაათავისუფლეთ ადგილი ცვლის დაწყებამდე.",
            ["disk_unknown"] = "დისკზე თავისუფალი ადგილის გაგება ვერ მოხერხდა.",
            ["journal_broken"] = "სადგურის ჟურნალი დისკზე ვერ ჩაიწერა: ცვლილებები შეჩერებულია დისკის შემოწმებამდე.",
            ["no_lan"] = "კომპიუტერს ლოკალურ ქსელში მისამართი არ აქვს — ტელეფონები სადგურს ვერ იპოვიან.",
            ["wifi_weak"] = "სუსტი Wi-Fi ({ssid}, {pct}%): შეაერთეთ კაბელი ან კომპიუტერი წვდომის წერტილთან ახლოს მოათავსეთ.",
            ["firewall_unscoped"] = "ფაირვოლში არ არის წესი, რომელიც სადგურის პორტს ლოკალური ქსელით ზღუდავს.",
            ["on_battery"] = "კომპიუტერი ბატარეაზე მუშაობს.",
            ["sleep_not_blocked"] = "კომპიუტერმა შეიძლება ცვლის შუაში ძილის რეჟიმში გადავიდეს — შეამოწმეთ კვების პარამეტრები.",
            ["unclean_shutdown"] = "წინა მუშაობა მოულოდნელად შეწყდა (კვება გაითიშა?). შენახული შეკვეთები უსაფრთხოდაა; შეამოწმეთ დაუსრულებელი გადახდები.",
            ["service_unmanaged"] = "ხიდი სერვისად არ არის გაშვებული: შეფერხების შემდეგ თავად არ ჩაირთვება.",
            ["fenced_moved"] = "სადგურის მონაცემები სხვა კომპიუტერიდან არის გადმოწერილი.",
            ["fenced_rollback"] = "ამ კომპიუტერზე სადგურის მონაცემების ძველი ასლი აღდგა.",
            ["fence_unreadable"] = "ამ კომპიუტერის იდენტიფიცირება ვერ მოხერხდა — სადგური უსაფრთხოებისთვის დაბლოკილია.",
        },
    };
}
