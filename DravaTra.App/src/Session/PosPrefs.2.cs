using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Orders.Bill;
using DravaTra.Controller;
using DravaTra.Print;

namespace DravaTra.App.Session
{
    /// <summary>Один сбой пути настроек. <c>Kind</c> — что отказало;
    /// <c>QuarantinedTo</c> — куда положена повреждённая копия.</summary>
    public sealed record PosPrefsProblem(
        PosPrefsProblemKind Kind, string Field, string Detail, string? QuarantinedTo = null)
    {
        /// <summary>Текст для кассира на запрошенном языке (по языковой группе; без языка —
        /// язык интерфейса). При сбое чтения, записи или потере настроек в скобках
        /// добавляется <c>Detail</c>.</summary>
        public string Text(string locale)
        {
            // A null locale falls back to the UI culture's two-letter name. Only the part before
            // the first '-' or '_' is kept and lowercased, so "ru-RU" gives "ru", "ka_GE" gives
            // "ka" and "TR" gives "tr". Any other group gets the English texts.
            var group = (locale ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                .Split(['-', '_'], 2)[0].ToLowerInvariant();
            // The five texts are taken apart by position, so every language must list them in the
            // same order: restored, lost, unreadable, unwritable, then generic. The generic text
            // has its own wording when Field is "offlineSeq". In that case it tells the cashier
            // that no number was issued and the sale was not created, not just that a setting may
            // be lost after a restart.
            var (restored, lost, unreadable, unwritable, generic) = group switch
            {
                "ru" => ("Файл настроек кассы был повреждён — восстановлена последняя сохранённая копия. Проверьте настройки устройства.",
                         "Файл настроек кассы повреждён, целой копии нет — настройки этого устройства сброшены. Проверьте пару с мостом и терминал.",
                         "Файл настроек кассы не читается — изменения не сохраняются, офлайн-номера не выдаются. Проверьте диск и права.",
                         "Настройки вида не сохранились на диск — после перезапуска они вернутся к прежним.",
                         Field == "offlineSeq"
                             ? "Не удалось сохранить офлайн-номер чека (диск полон или только для чтения) — номер не выдан, продажа не оформлена."
                             : "Не удалось сохранить настройку кассы на диск (диск полон или только для чтения) — после перезапуска она может пропасть."),
                "ka" => ("სალაროს პარამეტრების ფაილი დაზიანდა — აღდგა ბოლო შენახული ასლი. შეამოწმეთ მოწყობილობის პარამეტრები.",
                         "სალაროს პარამეტრების ფაილი დაზიანდა და მთელი ასლი არ არის — ამ მოწყობილობის პარამეტრები განულდა. შეამოწმეთ ხიდთან დაწყვილება და ტერმინალი.",
                         "სალაროს პარამეტრების ფაილი არ იკითხება — ცვლილებები არ ინახება, ოფლაინ ნომრები არ გაიცემა. შეამოწმეთ დისკი და უფლებები.",
                         "ხედის პარამეტრები დისკზე ვერ შეინახა — გადატვირთვის შემდეგ ძველი დაბრუნდება.",
                         Field == "offlineSeq"
                             ? "ჩეკის ოფლაინ ნომერი ვერ შეინახა (დისკი სავსეა ან მხოლოდ წასაკითხია) — ნომერი არ გაიცა, გაყიდვა არ გაფორმდა."
                             : "სალაროს პარამეტრი დისკზე ვერ შეინახა (დისკი სავსეა ან მხოლოდ წასაკითხია) — გადატვირთვის შემდეგ შეიძლება დაიკარგოს."),
                "tr" => ("Kasa ayar dosyası bozulmuştu — son kaydedilen kopya geri yüklendi. Cihaz ayarlarını kontrol edin.",
                         "Kasa ayar dosyası bozuk ve sağlam kopya yok — bu cihazın ayarları sıfırlandı. Köprü eşleşmesini ve terminali kontrol edin.",
                         "Kasa ayar dosyası okunamıyor — değişiklikler kaydedilmiyor, çevrimdışı numara verilmiyor. Diski ve izinleri kontrol edin.",
                         "Görünüm ayarları diske kaydedilemedi — yeniden başlatınca eski hâline döner.",
                         Field == "offlineSeq"
                             ? "Çevrimdışı fiş numarası kaydedilemedi (disk dolu veya salt okunur) — numara verilmedi, satış oluşturulmadı."
                             : "Kasa ayarı diske kaydedilemedi (disk dolu veya salt okunur) — yeniden başlatınca kaybolabilir."),
                _ => ("The register settings file was damaged — the last saved copy was restored. Check the device settings.",
                         "The register settings file is damaged and no intact copy exists — this device's settings were reset. Check the bridge pairing and the terminal.",
                         "The register settings file cannot be read — changes are not saved and offline numbers are not issued. Check the disk and permissions.",
                         "Display settings could not be saved to disk — they will revert after a restart.",
                         Field == "offlineSeq"
                             ? "Could not save the offline receipt number (disk full or read-only) — no number issued, the sale was not created."
                             : "Could not save a register setting to disk (disk full or read-only) — it may be lost after a restart."),
            };
            // Any Kind other than these four gets the generic text, including the "offlineSeq"
            // sale message above.
            var head = Kind switch
            {
                PosPrefsProblemKind.RestoredFromBackup => restored,
                PosPrefsProblemKind.Lost => lost,
                PosPrefsProblemKind.Unreadable => unreadable,
                PosPrefsProblemKind.Unwritable => unwritable,
                _ => generic,
            };
            // Detail is appended only for Unreadable, Unwritable and Lost. It is never shown for
            // RestoredFromBackup or generic problems, even when set. A blank or whitespace Detail
            // is dropped, so the text never ends in empty brackets. For example, a head text with
            // Detail "disk full" becomes head + " (disk full)".
            return (Kind is PosPrefsProblemKind.Unreadable or PosPrefsProblemKind.Unwritable or PosPrefsProblemKind.Lost)
                && !string.IsNullOrWhiteSpace(Detail) ? head + " (" + Detail + ")" : head;
        }
    }

    /// <summary>Сбой записи настроек; исходная ошибка лежит внутри.</summary>
    public sealed class PosPrefsWriteException : IOException
    {
        /// <summary>
        /// The original error is kept as InnerException. Because the type derives from IOException,
        /// handlers that catch IOException also catch this failure.
        /// </summary>
        public PosPrefsWriteException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Файловое устройство хранения настроек кассы.</summary>
    public sealed class PosPrefsFileDisk : IPosPrefsDisk
    {
        /// <summary>Файл целиком или <c>null</c>, если его нет. Не запирает.</summary>
        public string? ReadText(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        /// <summary>Записать текст в файл целиком и выгрузить его на диск.</summary>
        public void WriteFlushed(string path, string text)
        {
            // FileMode.Create truncates an existing file or creates a new one, so no stale tail
            // from a longer earlier version survives. FileShare.None keeps other handles out until
            // the stream is disposed. The directory must already exist, or the constructor throws.
            using var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            // The whole text is encoded and written in a single call. If writing fails part way,
            // the file may hold only part of it, because Create has already truncated it.
            fs.Write(Utf8.GetBytes(text));
            // flushToDisk: true asks the OS to push the bytes past its own cache to the device
            // before returning. A plain Flush only empties the stream's buffer, which could leave
            // the file short or empty after a power cut.
            fs.Flush(flushToDisk: true);
        }

        /// <summary>Перенос файла с заменой.</summary>
        public void Move(string from, string to) => File.Move(from, to, overwrite: true);

        /// <summary>Завести каталог.</summary>
        public void EnsureDirectory(string dir) => Directory.CreateDirectory(dir);

        /// <summary>Общий экземпляр.</summary>
        public static PosPrefsFileDisk Instance { get; } = new();

        /// <summary>
        /// false means no byte order mark is written, so the file starts directly with the text.
        /// The encoding is shared by every call and only used for GetBytes.
        /// </summary>
        private static readonly UTF8Encoding Utf8 = new(false);
    }

    /// <summary>Хранилище памяти выбора поверх PosPrefs.</summary>
    public sealed class PosPrefsChoiceStore : IPosChoiceMemoryStore
    {
        /// <summary>
        /// This class keeps no copy of its own. Every Load and Save goes straight to ChoiceMemory
        /// on this instance, so two stores built over the same PosPrefs always see each other's
        /// writes.
        /// </summary>
        private readonly PosPrefs _prefs;

        /// <summary>Хранилище памяти выбора над общим состоянием.</summary>
        public PosPrefsChoiceStore(PosPrefs prefs) => _prefs = prefs;

        /// <inheritdoc />
        public string Load() => _prefs.ChoiceMemory;

        /// <inheritdoc />
        public void Save(string json) => _prefs.ChoiceMemory = json;
    }

    /// <summary>Состояние вкладки «Документы на печать»: неизменяемый снимок, который
    /// владелец подменяет целиком.</summary>
    public sealed record PrintDocsUiState
    {
        /// <summary>Машинное имя вида из каталога конструктора (например <c>sale-bill</c>).</summary>
        public string Kind { get; init; } = "";

        /// <summary>Выбранный уровень; начальный <c>Master</c>.</summary>
        public PrintDocLevel Level { get; init; } = PrintDocLevel.Master;

        /// <summary>Применённые настройки уровня.</summary>
        public PrintDocSettings Base { get; init; } = PrintDocSettings.Empty;

        /// <summary>Черновик настроек того же уровня.</summary>
        public PrintDocSettings Draft { get; init; } = PrintDocSettings.Empty;

        /// <summary>Применённая бумажная схема вида.</summary>
        public PrintDocsPaper Paper { get; init; }

        /// <summary>Черновик бумажной схемы.</summary>
        public PrintDocsPaper PaperDraft { get; init; }

        /// <summary>Активная вкладка: <c>"look"</c> внешний вид, <c>"paper"</c> бумага,
        /// <c>"base"</c> основание. По умолчанию look.</summary>
        public string Tab { get; init; } = "look";

        /// <summary>Канал печати из каталога конструктора (<c>"simple"</c> обычный или
        /// <c>"channel:fiscal"</c> фискальный).</summary>
        public string Channel { get; init; }

        /// <summary>Настройка превью; <c>null</c> — не задана.</summary>
        public int? PreviewMm { get; init; }

        /// <summary>Плашка сверху холста.</summary>
        public PrintDocsBanner? Banner { get; init; }

        /// <summary>Текст служебного баннера.</summary>
        public string BannerText { get; init; }

        /// <summary>Основание открыто кассиром в этой сессии.</summary>
        public bool Unlocked { get; init; }

        /// <summary>Идёт операция.</summary>
        public bool Busy { get; init; }

        /// <summary>Строка дополнительных инструментов раскрыта.</summary>
        public bool MoreOpen { get; init; }

        /// <summary>Текст поиска.</summary>
        public string Search { get; init; } = "";

        /// <summary>Промежуточный шаг «список видов».</summary>
        public bool ListStep { get; init; }

        /// <summary>Применённая подложка холста.</summary>
        public JsonObject SheetBase { get; init; } = [];

        /// <summary>Черновик подложки.</summary>
        public JsonObject SheetDraft { get; init; } = [];

        /// <summary>Черновик отличается от применённого: настройки, бумага или подложка.</summary>
        public bool Dirty =>
            !SameSettings(Draft, Base) ||
            !Equals(PaperDraft, Paper) ||
            !JsonNode.DeepEquals(SheetDraft, SheetBase);

        /// <summary>Настройки равны, если равны их JSON-представления.</summary>
        internal static bool SameSettings(PrintDocSettings a, PrintDocSettings b) =>
            JsonNode.DeepEquals(a.ToJson(), b.ToJson());
    }

    /// <summary>Обвязка вкладки «Документы на печать», которую задаёт владелец.</summary>
    public sealed class PosPrintDocsPorts
    {
        /// <summary>Текст файла или <c>null</c>, если его нет.</summary>
        public required Func<string?> Location { get; init; }

        /// <summary>Разобрать текст файла в JSON.</summary>
        public required Func<string, JsonObject> File { get; init; }

        /// <summary>Сохранить черновик вкладки.</summary>
        public required Func<string, PrintDocsEdit, CancellationToken, Task<PrintDocsSave>> Save { get; init; }

        /// <summary>Сбросить файл вкладки; <c>null</c> — сбрасывать нечего.</summary>
        public Func<string, CancellationToken, Task>? Discard { get; init; }

        /// <summary>Можно ли менять формы на этом устройстве.</summary>
        public required Func<bool> CanEdit { get; init; }

        /// <summary>Запросить подтверждение; <c>true</c> — разрешено.</summary>
        public required Func<Task<bool>> Approve { get; init; }

        /// <summary>Тестовая печать документа на выбранный принтер.</summary>
        public required Func<string, PrintDocument, PrinterTarget, string, CancellationToken, Task<PrecheckOutcome>> TestPrint { get; init; }

        /// <summary>Тестовая печать по роли принтера; <c>null</c> — не поддерживается.</summary>
        public Func<string, PrintDocument, PrinterTarget, string, CancellationToken, Task<PrecheckOutcome>>? TestPrintByRole { get; init; }

        /// <summary>Список ККТ для фискальной панели.</summary>
        public Func<string, CancellationToken, Task<(IReadOnlyList<FiscalKkt> Started, bool Confident)>>? Kkts { get; init; }

        /// <summary>Тестовая печать через фискальный маршрут.</summary>
        public Func<string, PrintDocument, string, FiscalPrintTarget, CancellationToken, Task<PrecheckOutcome>>?
            TestPrintFiscal
        { get; init; }

        /// <summary>Тексты для бумажного документа.</summary>
        public Func<PrecheckText>? Paper { get; init; }

        /// <summary>Денежные подписи для образца.</summary>
        public Func<PosPrintDocsSample.MoneyLabels>? Money { get; init; }

        /// <summary>Имя файла интерфейса.</summary>
        public string? UiFile { get; init; }

        /// <summary>Рабочий каталог и его имя; <c>null</c> — нет.</summary>
        public Func<(string Dir, string Name)?> Workspace { get; init; } = () => null;

        /// <summary>Состояние облачной копии вида.</summary>
        public Func<string, PrintDocsCloudStatus> Status { get; init; } = _ => PrintDocsCloudStatus.Clean;

        /// <summary>Принтер этого устройства для вида; <c>null</c> — не задан.</summary>
        public Func<string, PrinterTarget?> DevicePrinter { get; init; } = _ => null;

        /// <summary>Язык интерфейса.</summary>
        public Func<string> Locale { get; init; } = () => "en";

        /// <summary>Точка и бренд для вида.</summary>
        public Func<string, (string Outlet, string Brand2)> LocationInfo { get; init; } = _ => ("", "");

        /// <summary>Текущее время.</summary>
        public Func<DateTimeOffset> Now { get; init; } = () => DateTimeOffset.Now;

        /// <summary>Идентификатор устройства; <c>null</c> — нет.</summary>
        public Func<string?> DeviceId { get; init; } = () => null;

        /// <summary>Вертикаль заведения для вида; <c>null</c> — не задана.</summary>
        public Func<string, string?> Vertical { get; init; } = _ => null;
    }
}
