/*
 * Holds one fixed set of phone-handoff screen strings per language and hands callers the right set
 * for a station locale. A static dictionary keyed by two-letter language codes is built once, when
 * the type is first used. ForLocale normalises the requested tag and then tries four lookups in
 * turn: exact, base language, case-insensitive, and finally English. Every path returns one of the
 * shared instances from that dictionary. The instance helpers fill the {sec}, {name} and {code}
 * placeholders of a chosen set, and two of them pass codes through PhoneHandoffRules.FormatCode
 * first. Because the properties are init-only, the shared sets cannot be reassigned after the
 * table is built.
 */
using System.Collections.Generic;
using System.Globalization;

namespace DravaTra.App.Companions;

/// <summary>
/// Texts of the "register on a phone" flow, picked by the station's locale. One set of texts per language; a locale
/// without its own set falls back to its base language and then to English.
/// </summary>
public sealed record PhoneHandoffTexts
{
    /// <summary>
    /// Heading of the phone-handoff screen. Like every property here, it defaults to the empty
    /// string, so a table entry that leaves it out yields an empty heading rather than null. Being
    /// init-only, it is fixed once its table entry is built. A caller wanting a changed copy has to
    /// use a with-expression, which creates a new record and leaves the shared instance in the
    /// table untouched.
    /// </summary>
    public string HandoffTitle { get; init; } = "";
    public string HandoffIntro { get; init; } = "";
    /// <summary>
    /// Label for the choice of which app runs on the phone; AppPos and AppWaiter are the two option
    /// texts that go with it in the table. It has no placeholder, so it is returned exactly as
    /// stored.
    /// </summary>
    public string HandoffApp { get; init; } = "";
    /// <summary>
    /// Option text for running the phone as a register. The translations keep the app's own name in
    /// Latin letters inside parentheses, so the name reads the same in every language. The Japanese
    /// and Chinese entries use full-width parentheses, and the Korean one has no space before the
    /// parenthesis. Code that searches for the name inside this text should therefore not assume an
    /// ASCII parenthesis or a leading space.
    /// </summary>
    public string AppPos { get; init; } = "";
    /// <summary>
    /// Option text for running the phone as a waiter app, paired with AppPos. Its parenthesised app
    /// name is likewise left untranslated, so both options name the two apps the same way whatever
    /// the locale.
    /// </summary>
    public string AppWaiter { get; init; } = "";
    /// <summary>
    /// Caption for requesting a fresh QR. QrExpired tells the user to show a new one, so this
    /// caption and that message describe the same step, one as the action and one as the reason for
    /// it.
    /// </summary>
    public string NewQr { get; init; } = "";
    /// <summary>
    /// Countdown template whose {sec} token ExpiresIn replaces with the seconds left. For example,
    /// ExpiresIn(45) on the English set gives "QR valid for 45 s". The match is ordinal and
    /// case-sensitive on the exact token, so a translation must keep {sec} spelled exactly, or the
    /// raw token or no number at all would appear. A template is needed because word order varies:
    /// Japanese puts the number before its word for seconds. The seconds are formatted with the
    /// invariant culture, and nothing here clamps a negative value.
    /// </summary>
    public string QrExpires { get; init; } = "";
    /// <summary>
    /// Message for a QR whose validity has run out, asking the user to show a new one. It is plain
    /// text with no placeholder. Nothing in this type decides when expiry happens; it only supplies
    /// the wording.
    /// </summary>
    public string QrExpired { get; init; } = "";
    /// <summary>
    /// Notice that only the app's own scanner can read this QR, and that updating the bridge would
    /// let the phone camera read it. It carries no placeholder and is returned exactly as stored.
    /// </summary>
    public string QrAppOnly { get; init; } = "";
    /// <summary>
    /// Status line shown while waiting for a phone to answer. The English entry ends in the single
    /// ellipsis character (…) rather than three dots. Code that measures or trims the text should
    /// count it as one character.
    /// </summary>
    public string WaitingPhone { get; init; } = "";
    /// <summary>
    /// Template for an incoming connection request; Asks substitutes the phone's reported name for
    /// {name}. The quotation marks around the name belong to each translation: curly quotes in
    /// English, guillemets in Russian and French, corner brackets in Japanese and Korean. Callers
    /// should therefore pass the bare name. Example: Asks("Kitchen 2") on the English set gives
    /// 'Phone “Kitchen 2” asks to connect'. A null name simply removes the token, because
    /// string.Replace treats a null replacement as empty.
    /// </summary>
    public string PhoneAsks { get; init; } = "";
    /// <summary>
    /// Prompt asking the user to match the code shown here against the phone screen. Most entries
    /// end with a colon, full-width in Japanese and Chinese, leaving the code itself to appear
    /// after the text. No placeholder is filled into this string.
    /// </summary>
    public string CompareCode { get; init; } = "";
    /// <summary>
    /// Continuation fragment that LoginLine fills by replacing {code} with the result of
    /// PhoneHandoffRules.FormatCode. In English it starts mid-sentence with a lowercase "and", and
    /// the Japanese version begins with a connecting particle for the same reason. It only reads
    /// correctly when joined to a preceding line. Translations must keep the {code} token verbatim
    /// for the ordinal replacement to find it.
    /// </summary>
    public string WithLogin { get; init; } = "";
    /// <summary>
    /// Progress line shown while the phone's sign-in is being checked. Like WaitingPhone, it ends
    /// with an ellipsis and has no placeholder.
    /// </summary>
    public string Checking { get; init; } = "";
    /// <summary>
    /// Question about how the phone should sign in. AsDevice, AsSelf and AsNone are the three
    /// answers that go with it in each table entry.
    /// </summary>
    public string AskAs { get; init; } = "";
    /// <summary>
    /// Answer to AskAs: sign the phone in as a device of the location rather than under a person's
    /// account.
    /// </summary>
    public string AsDevice { get; init; } = "";
    /// <summary>
    /// Answer to AskAs: sign the phone in with the current user's own account.
    /// </summary>
    public string AsSelf { get; init; } = "";
    /// <summary>
    /// Answer to AskAs: pair the phone without any sign-in. Together with AsDevice and AsSelf, it
    /// completes the three choices the question offers.
    /// </summary>
    public string AsNone { get; init; } = "";
    /// <summary>
    /// Approve-button text covering both the phone and its sign-in. ConfirmPhone is the narrower
    /// variant, and the two texts differ only in whether a sign-in is part of the approval.
    /// </summary>
    public string ConfirmPhoneAndLogin { get; init; } = "";
    /// <summary>
    /// Approve-button text for the phone alone, without any sign-in. It is the counterpart of
    /// ConfirmPhoneAndLogin.
    /// </summary>
    public string ConfirmPhone { get; init; } = "";
    /// <summary>
    /// Refusal button text, worded as "not our phone" so the user rejects a device that does not
    /// belong to them. Declined is the matching result message.
    /// </summary>
    public string Decline { get; init; } = "";
    /// <summary>
    /// Result message after the phone has been refused, paired with the Decline button text. It has
    /// no placeholder.
    /// </summary>
    public string Declined { get; init; } = "";
    /// <summary>
    /// Closing message when the phone is connected to the station and also signed in. DonePaired is
    /// the same message without the sign-in part.
    /// </summary>
    public string DoneWithLogin { get; init; } = "";
    /// <summary>
    /// Closing message when the phone is connected to the station without a sign-in. It is the
    /// shorter sibling of DoneWithLogin.
    /// </summary>
    public string DonePaired { get; init; } = "";
    /// <summary>
    /// Template for a sign-in that a manager approves later in Admin; AdminLine replaces {code}
    /// with whatever PhoneHandoffRules.FormatCode returns. StationError takes its code raw, but
    /// this code is formatted first, the same way LoginLine formats its code. The user therefore
    /// sees the same form in both lines.
    /// </summary>
    public string AdminCode { get; init; } = "";
    /// <summary>
    /// Alternative text describing the Admin sign-in QR. It has no placeholder, so the code itself
    /// never appears in this string.
    /// </summary>
    public string AdminCodeAlt { get; init; } = "";
    /// <summary>
    /// Error text for when the bridge on this computer does not answer at all. It has no
    /// placeholder.
    /// </summary>
    public string NoBridge { get; init; } = "";
    /// <summary>
    /// Error text for a bridge that answers but has station mode switched off. It differs from
    /// NoBridge, where no answer comes back at all.
    /// </summary>
    public string StationOff { get; init; } = "";
    /// <summary>
    /// Template for a refusal reported by the station; Error puts the given code into {code}
    /// verbatim, with no formatting. Example: Error("E42") on the English set gives "The station
    /// refused: E42". A null code removes the token and leaves the text ending in a colon and
    /// space.
    /// </summary>
    public string StationError { get; init; } = "";

    /// <summary>
    /// Lookup table from language code to text set, built once by the static initialiser. The
    /// ordinal comparer makes TryGetValue case-sensitive, which is why ForLocale adds its own
    /// case-insensitive pass. Entries use indexer syntax, so a key repeated further down would
    /// silently replace the earlier set rather than throw. The keys are bare two-letter lowercase
    /// codes. "en" has to stay present, because ForLocale's last step reads it with the indexer,
    /// which throws KeyNotFoundException for a missing key.
    /// </summary>
    private static readonly Dictionary<string, PhoneHandoffTexts> Table = new(System.StringComparer.Ordinal)
    {
        // ------------------------------------------------ English
        ["en"] = new()
        {
            HandoffTitle = "Take the register to a phone",
            HandoffIntro = "Point the phone camera at the QR. The phone becomes a register of this station, and if it is not signed in yet, its sign-in is approved right here.",
            HandoffApp = "App on the phone",
            AppPos = "Register (DravaTra)",
            AppWaiter = "Waiter (Garvora Team)",
            NewQr = "New QR",
            QrExpires = "QR valid for {sec} s",
            QrExpired = "The QR has expired — show a new one.",
            QrAppOnly = "Only the app scanner can read this QR: update the bridge so the phone camera can read it.",
            WaitingPhone = "Waiting for the phone…",
            PhoneAsks = "Phone “{name}” asks to connect",
            CompareCode = "Compare the code with the phone screen:",
            WithLogin = "and sign in to the cloud (code {code})",
            Checking = "Checking the phone sign-in…",
            AskAs = "How should the phone sign in?",
            AsDevice = "As a location device",
            AsSelf = "With my account",
            AsNone = "Don't sign in",
            ConfirmPhoneAndLogin = "Approve phone and sign-in",
            ConfirmPhone = "Approve phone",
            Decline = "Not our phone",
            Declined = "The phone was declined.",
            DoneWithLogin = "The phone is connected to the station and signed in.",
            DonePaired = "The phone is connected to the station.",
            AdminCode = "A manager will approve the phone sign-in in Admin: code {code}.",
            AdminCodeAlt = "Phone sign-in QR for Admin",
            NoBridge = "This PC's bridge is not responding.",
            StationOff = "Station mode is off in this PC's bridge.",
            StationError = "The station refused: {code}"
        },

        // ------------------------------------------------ Abkhaz
        ["ab"] = new()
        {
            HandoffTitle = "Акасса ателефон ахь аиагара",
            HandoffIntro = "Ателефон акамера QR ахь иԥхьашәкыл. Ателефон ари астанциа акасса ахоит, уи макьана иҩналаӡамзар, аҩналара абраҟа иазхоит.",
            HandoffApp = "Ателефон аҟны аԥшьқа",
            AppPos = "Акасса (DravaTra)",
            AppWaiter = "Аофициант (Garvora Team)",
            NewQr = "Ҿыц QR",
            QrExpires = "QR {sec} с аус ауеит",
            QrExpired = "QR аамҭа ҵуеит — ҿыцк аашәырԥш.",
            QrAppOnly = "Ари QR аԥшьқа асканер мацара иаԥхьоит: ателефон акамера иаԥхьаразы ацҳа шәырҿыц.",
            WaitingPhone = "Ателефон ҳазыԥшуп…",
            PhoneAsks = "«{name}» ателефон аидҳәалара иаҳәоит",
            CompareCode = "Акод ателефон аекран иаԥышәшәа:",
            WithLogin = "аԥсҭҳәа ахь аҩналареи (акод {code})",
            Checking = "Ателефон аҩналара ҳгәаҭоит…",
            AskAs = "Ателефон ишԥаҩнало?",
            AsDevice = "Аҭыԥ аиурыга иаҳасабала",
            AsSelf = "Сара сыҭаҩрала",
            AsNone = "Иҩналарым",
            ConfirmPhoneAndLogin = "Ателефони аҩналареи ашьақәырӷәӷәара",
            ConfirmPhone = "Ателефон ашьақәырӷәӷәара",
            Decline = "Ари ҳтелефон акәӡам",
            Declined = "Ателефон аҟәыҵхоуп.",
            DoneWithLogin = "Ателефон астанциа иадҳәалеит, иҩналеит.",
            DonePaired = "Ателефон астанциа иадҳәалеит.",
            AdminCode = "Ателефон аҩналара анапхгаҩ Admin аҟны ишьақәирӷәӷәоит: акод {code}.",
            AdminCodeAlt = "Admin азы ателефон аҩналара QR",
            NoBridge = "Ари акомпиутер ацҳа аҭак ҟанаҵом.",
            StationOff = "Ари акомпиутер ацҳа аҟны астанциа арежим ырцәоуп.",
            StationError = "Астанциа иаҟәнаҳаит: {code}"
        },

        // ------------------------------------------------ Arabic
        ["ar"] = new()
        {
            HandoffTitle = "نقل الصندوق إلى الهاتف",
            HandoffIntro = "وجّه كاميرا الهاتف نحو رمز QR. سيصبح الهاتف صندوقًا لهذه المحطة، وإن لم يكن مسجّلًا الدخول بعد فستتم الموافقة على دخوله هنا.",
            HandoffApp = "التطبيق على الهاتف",
            AppPos = "الصندوق (DravaTra)",
            AppWaiter = "النادل (Garvora Team)",
            NewQr = "رمز QR جديد",
            QrExpires = "رمز QR صالح لمدة {sec} ث أخرى",
            QrExpired = "انتهت صلاحية رمز QR — اعرض رمزًا جديدًا.",
            QrAppOnly = "لا يقرأ هذا الرمز إلا ماسح التطبيق: حدّث الجسر لكي تقرأه كاميرا الهاتف.",
            WaitingPhone = "في انتظار الهاتف…",
            PhoneAsks = "الهاتف «{name}» يطلب الاتصال",
            CompareCode = "قارن الرمز بشاشة الهاتف:",
            WithLogin = "وتسجيل الدخول إلى السحابة (الرمز {code})",
            Checking = "جارٍ التحقق من دخول الهاتف…",
            AskAs = "كيف يسجّل الهاتف الدخول؟",
            AsDevice = "كجهاز للمنشأة",
            AsSelf = "بحسابي",
            AsNone = "عدم تسجيل الدخول",
            ConfirmPhoneAndLogin = "الموافقة على الهاتف والدخول",
            ConfirmPhone = "الموافقة على الهاتف",
            Decline = "ليس هاتفنا",
            Declined = "تم رفض الهاتف.",
            DoneWithLogin = "اتصل الهاتف بالمحطة وسجّل الدخول.",
            DonePaired = "اتصل الهاتف بالمحطة.",
            AdminCode = "سيوافق المدير على دخول الهاتف في Admin: الرمز {code}.",
            AdminCodeAlt = "رمز QR لدخول الهاتف من أجل Admin",
            NoBridge = "جسر هذا الحاسوب لا يستجيب.",
            StationOff = "وضع المحطة معطّل في جسر هذا الحاسوب.",
            StationError = "رفضت المحطة: {code}"
        },

        // ------------------------------------------------ Azerbaijani
        ["az"] = new()
        {
            HandoffTitle = "Kassanı telefona köçür",
            HandoffIntro = "Telefonun kamerasını QR-a tutun. Telefon bu stansiyanın kassası olacaq; hələ daxil olmayıbsa, giriş elə burada təsdiqlənir.",
            HandoffApp = "Telefondakı tətbiq",
            AppPos = "Kassa (DravaTra)",
            AppWaiter = "Ofisiant (Garvora Team)",
            NewQr = "Yeni QR",
            QrExpires = "QR daha {sec} san etibarlıdır",
            QrExpired = "QR-ın vaxtı bitdi — yenisini göstərin.",
            QrAppOnly = "Bu QR-ı yalnız tətbiqin skaneri oxuyur: telefon kamerasının oxuması üçün körpünü yeniləyin.",
            WaitingPhone = "Telefon gözlənilir…",
            PhoneAsks = "«{name}» telefonu qoşulmaq istəyir",
            CompareCode = "Kodu telefonun ekranı ilə tutuşdurun:",
            WithLogin = "və buluda daxil olmaq (kod {code})",
            Checking = "Telefonun girişi yoxlanılır…",
            AskAs = "Telefon necə daxil olsun?",
            AsDevice = "Məkanın cihazı kimi",
            AsSelf = "Mənim hesabımla",
            AsNone = "Daxil olmasın",
            ConfirmPhoneAndLogin = "Telefonu və girişi təsdiqlə",
            ConfirmPhone = "Telefonu təsdiqlə",
            Decline = "Bu bizim telefon deyil",
            Declined = "Telefon rədd edildi.",
            DoneWithLogin = "Telefon stansiyaya qoşuldu və daxil oldu.",
            DonePaired = "Telefon stansiyaya qoşuldu.",
            AdminCode = "Telefonun girişini rəhbər Admin-də təsdiqləyəcək: kod {code}.",
            AdminCodeAlt = "Admin üçün telefon girişi QR-ı",
            NoBridge = "Bu kompüterin körpüsü cavab vermir.",
            StationOff = "Bu kompüterin körpüsündə stansiya rejimi söndürülüb.",
            StationError = "Stansiya imtina etdi: {code}"
        },

        // ------------------------------------------------ Bulgarian
        ["bg"] = new()
        {
            HandoffTitle = "Вземи касата на телефона",
            HandoffIntro = "Насочете камерата на телефона към QR кода. Телефонът става каса на тази станция, а ако още не е влязъл, входът се одобрява тук.",
            HandoffApp = "Приложение на телефона",
            AppPos = "Каса (DravaTra)",
            AppWaiter = "Сервитьор (Garvora Team)",
            NewQr = "Нов QR",
            QrExpires = "QR е валиден още {sec} с",
            QrExpired = "QR кодът изтече — покажете нов.",
            QrAppOnly = "Този QR се чете само от скенера на приложението: обновете моста, за да го чете камерата на телефона.",
            WaitingPhone = "Чакаме телефона…",
            PhoneAsks = "Телефонът „{name}“ иска да се свърже",
            CompareCode = "Сравнете кода с екрана на телефона:",
            WithLogin = "и вход в облака (код {code})",
            Checking = "Проверяваме входа на телефона…",
            AskAs = "Как да влезе телефонът?",
            AsDevice = "Като устройство на обекта",
            AsSelf = "С моя акаунт",
            AsNone = "Без вход",
            ConfirmPhoneAndLogin = "Одобри телефона и входа",
            ConfirmPhone = "Одобри телефона",
            Decline = "Това не е наш телефон",
            Declined = "Телефонът е отказан.",
            DoneWithLogin = "Телефонът е свързан със станцията и влезе.",
            DonePaired = "Телефонът е свързан със станцията.",
            AdminCode = "Входа на телефона ще одобри ръководител в Admin: код {code}.",
            AdminCodeAlt = "QR за вход на телефона за Admin",
            NoBridge = "Мостът на този компютър не отговаря.",
            StationOff = "Режимът на станция е изключен в моста на този компютър.",
            StationError = "Станцията отказа: {code}"
        },

        // ------------------------------------------------ Bengali
        ["bn"] = new()
        {
            HandoffTitle = "ক্যাশ রেজিস্টার ফোনে নিন",
            HandoffIntro = "ফোনের ক্যামেরা QR-এর দিকে ধরুন। ফোনটি এই স্টেশনের ক্যাশ রেজিস্টার হবে; এখনও সাইন ইন না থাকলে সাইন ইন এখানেই অনুমোদিত হবে।",
            HandoffApp = "ফোনের অ্যাপ",
            AppPos = "ক্যাশ রেজিস্টার (DravaTra)",
            AppWaiter = "ওয়েটার (Garvora Team)",
            NewQr = "নতুন QR",
            QrExpires = "QR আরও {sec} সেকেন্ড বৈধ",
            QrExpired = "QR-এর মেয়াদ শেষ — নতুন দেখান।",
            QrAppOnly = "এই QR শুধু অ্যাপের স্ক্যানার পড়ে: ফোনের ক্যামেরা যাতে পড়তে পারে, ব্রিজ হালনাগাদ করুন।",
            WaitingPhone = "ফোনের অপেক্ষায়…",
            PhoneAsks = "ফোন “{name}” সংযোগ চাইছে",
            CompareCode = "কোডটি ফোনের স্ক্রিনের সঙ্গে মিলিয়ে নিন:",
            WithLogin = "এবং ক্লাউডে সাইন ইন (কোড {code})",
            Checking = "ফোনের সাইন ইন যাচাই হচ্ছে…",
            AskAs = "ফোন কীভাবে সাইন ইন করবে?",
            AsDevice = "প্রতিষ্ঠানের ডিভাইস হিসেবে",
            AsSelf = "আমার অ্যাকাউন্টে",
            AsNone = "সাইন ইন করবে না",
            ConfirmPhoneAndLogin = "ফোন ও সাইন ইন অনুমোদন করুন",
            ConfirmPhone = "ফোন অনুমোদন করুন",
            Decline = "এটি আমাদের ফোন নয়",
            Declined = "ফোন প্রত্যাখ্যাত।",
            DoneWithLogin = "ফোন স্টেশনে যুক্ত হয়েছে ও সাইন ইন করেছে।",
            DonePaired = "ফোন স্টেশনে যুক্ত হয়েছে।",
            AdminCode = "ফোনের সাইন ইন ম্যানেজার Admin-এ অনুমোদন করবেন: কোড {code}।",
            AdminCodeAlt = "Admin-এর জন্য ফোন সাইন ইন QR",
            NoBridge = "এই পিসির ব্রিজ সাড়া দিচ্ছে না।",
            StationOff = "এই পিসির ব্রিজে স্টেশন মোড বন্ধ।",
            StationError = "স্টেশন প্রত্যাখ্যান করেছে: {code}"
        },

        // ------------------------------------------------ Czech
        ["cs"] = new()
        {
            HandoffTitle = "Vzít pokladnu do telefonu",
            HandoffIntro = "Namiřte fotoaparát telefonu na QR kód. Telefon se stane pokladnou této stanice, a pokud ještě není přihlášený, přihlášení se schválí přímo zde.",
            HandoffApp = "Aplikace v telefonu",
            AppPos = "Pokladna (DravaTra)",
            AppWaiter = "Číšník (Garvora Team)",
            NewQr = "Nový QR",
            QrExpires = "QR platí ještě {sec} s",
            QrExpired = "Platnost QR vypršela — zobrazte nový.",
            QrAppOnly = "Tento QR přečte jen skener aplikace: aktualizujte most, aby ho přečetl i fotoaparát telefonu.",
            WaitingPhone = "Čekáme na telefon…",
            PhoneAsks = "Telefon „{name}“ žádá o připojení",
            CompareCode = "Porovnejte kód s obrazovkou telefonu:",
            WithLogin = "a přihlásit se do cloudu (kód {code})",
            Checking = "Kontrolujeme přihlášení telefonu…",
            AskAs = "Jak se má telefon přihlásit?",
            AsDevice = "Jako zařízení provozovny",
            AsSelf = "Mým účtem",
            AsNone = "Nepřihlašovat",
            ConfirmPhoneAndLogin = "Schválit telefon a přihlášení",
            ConfirmPhone = "Schválit telefon",
            Decline = "To není náš telefon",
            Declined = "Telefon byl odmítnut.",
            DoneWithLogin = "Telefon je připojen ke stanici a přihlášen.",
            DonePaired = "Telefon je připojen ke stanici.",
            AdminCode = "Přihlášení telefonu schválí vedoucí v Adminu: kód {code}.",
            AdminCodeAlt = "QR přihlášení telefonu pro Admin",
            NoBridge = "Most tohoto počítače neodpovídá.",
            StationOff = "Režim stanice je v mostu tohoto počítače vypnutý.",
            StationError = "Stanice odmítla: {code}"
        },

        // ------------------------------------------------ Danish
        ["da"] = new()
        {
            HandoffTitle = "Tag kassen med på telefonen",
            HandoffIntro = "Ret telefonens kamera mod QR-koden. Telefonen bliver en kasse for denne station, og er den ikke logget ind endnu, godkendes login her.",
            HandoffApp = "App på telefonen",
            AppPos = "Kasse (DravaTra)",
            AppWaiter = "Tjener (Garvora Team)",
            NewQr = "Ny QR",
            QrExpires = "QR-koden gælder {sec} s endnu",
            QrExpired = "QR-koden er udløbet – vis en ny.",
            QrAppOnly = "Kun appens scanner læser denne QR-kode: opdater broen, så telefonens kamera kan læse den.",
            WaitingPhone = "Venter på telefonen…",
            PhoneAsks = "Telefonen »{name}« beder om at forbinde",
            CompareCode = "Sammenlign koden med telefonens skærm:",
            WithLogin = "og logge ind i skyen (kode {code})",
            Checking = "Tjekker telefonens login…",
            AskAs = "Hvordan skal telefonen logge ind?",
            AsDevice = "Som enhed for stedet",
            AsSelf = "Med min konto",
            AsNone = "Log ikke ind",
            ConfirmPhoneAndLogin = "Godkend telefon og login",
            ConfirmPhone = "Godkend telefonen",
            Decline = "Ikke vores telefon",
            Declined = "Telefonen blev afvist.",
            DoneWithLogin = "Telefonen er forbundet til stationen og logget ind.",
            DonePaired = "Telefonen er forbundet til stationen.",
            AdminCode = "En leder godkender telefonens login i Admin: kode {code}.",
            AdminCodeAlt = "Telefonens login-QR til Admin",
            NoBridge = "Broen på denne pc svarer ikke.",
            StationOff = "Stationstilstand er slået fra i broen på denne pc.",
            StationError = "Stationen afviste: {code}"
        },

        // ------------------------------------------------ German
        ["de"] = new()
        {
            HandoffTitle = "Kasse aufs Telefon holen",
            HandoffIntro = "Richten Sie die Telefonkamera auf den QR-Code. Das Telefon wird eine Kasse dieser Station; ist es noch nicht angemeldet, wird die Anmeldung gleich hier bestätigt.",
            HandoffApp = "App auf dem Telefon",
            AppPos = "Kasse (DravaTra)",
            AppWaiter = "Service (Garvora Team)",
            NewQr = "Neuer QR-Code",
            QrExpires = "QR-Code noch {sec} s gültig",
            QrExpired = "Der QR-Code ist abgelaufen – zeigen Sie einen neuen.",
            QrAppOnly = "Diesen QR-Code liest nur der Scanner der App: Aktualisieren Sie die Bridge, damit die Telefonkamera ihn liest.",
            WaitingPhone = "Warten auf das Telefon…",
            PhoneAsks = "Telefon „{name}“ möchte sich verbinden",
            CompareCode = "Vergleichen Sie den Code mit dem Telefonbildschirm:",
            WithLogin = "und in der Cloud anmelden (Code {code})",
            Checking = "Anmeldung des Telefons wird geprüft…",
            AskAs = "Wie soll sich das Telefon anmelden?",
            AsDevice = "Als Gerät des Standorts",
            AsSelf = "Mit meinem Konto",
            AsNone = "Nicht anmelden",
            ConfirmPhoneAndLogin = "Telefon und Anmeldung bestätigen",
            ConfirmPhone = "Telefon bestätigen",
            Decline = "Nicht unser Telefon",
            Declined = "Telefon abgelehnt.",
            DoneWithLogin = "Das Telefon ist mit der Station verbunden und angemeldet.",
            DonePaired = "Das Telefon ist mit der Station verbunden.",
            AdminCode = "Die Anmeldung des Telefons bestätigt eine Führungskraft in Admin: Code {code}.",
            AdminCodeAlt = "Anmelde-QR des Telefons für Admin",
            NoBridge = "Die Bridge dieses PCs antwortet nicht.",
            StationOff = "Der Stationsmodus ist in der Bridge dieses PCs ausgeschaltet.",
            StationError = "Die Station hat abgelehnt: {code}"
        },

        // ------------------------------------------------ Greek
        ["el"] = new()
        {
            HandoffTitle = "Πάρτε το ταμείο στο τηλέφωνο",
            HandoffIntro = "Στρέψτε την κάμερα του τηλεφώνου στο QR. Το τηλέφωνο γίνεται ταμείο αυτού του σταθμού και, αν δεν έχει συνδεθεί ακόμη, η σύνδεση εγκρίνεται εδώ.",
            HandoffApp = "Εφαρμογή στο τηλέφωνο",
            AppPos = "Ταμείο (DravaTra)",
            AppWaiter = "Σερβιτόρος (Garvora Team)",
            NewQr = "Νέο QR",
            QrExpires = "Το QR ισχύει ακόμη {sec} δ",
            QrExpired = "Το QR έληξε — εμφανίστε νέο.",
            QrAppOnly = "Αυτό το QR το διαβάζει μόνο ο σαρωτής της εφαρμογής: ενημερώστε τη γέφυρα για να το διαβάζει η κάμερα του τηλεφώνου.",
            WaitingPhone = "Αναμονή για το τηλέφωνο…",
            PhoneAsks = "Το τηλέφωνο «{name}» ζητά σύνδεση",
            CompareCode = "Συγκρίνετε τον κωδικό με την οθόνη του τηλεφώνου:",
            WithLogin = "και σύνδεση στο cloud (κωδικός {code})",
            Checking = "Έλεγχος σύνδεσης τηλεφώνου…",
            AskAs = "Πώς να συνδεθεί το τηλέφωνο;",
            AsDevice = "Ως συσκευή του καταστήματος",
            AsSelf = "Με τον λογαριασμό μου",
            AsNone = "Χωρίς σύνδεση",
            ConfirmPhoneAndLogin = "Έγκριση τηλεφώνου και σύνδεσης",
            ConfirmPhone = "Έγκριση τηλεφώνου",
            Decline = "Δεν είναι δικό μας τηλέφωνο",
            Declined = "Το τηλέφωνο απορρίφθηκε.",
            DoneWithLogin = "Το τηλέφωνο συνδέθηκε στον σταθμό και συνδέθηκε στον λογαριασμό.",
            DonePaired = "Το τηλέφωνο συνδέθηκε στον σταθμό.",
            AdminCode = "Τη σύνδεση του τηλεφώνου θα εγκρίνει υπεύθυνος στο Admin: κωδικός {code}.",
            AdminCodeAlt = "QR σύνδεσης τηλεφώνου για το Admin",
            NoBridge = "Η γέφυρα αυτού του υπολογιστή δεν αποκρίνεται.",
            StationOff = "Η λειτουργία σταθμού είναι απενεργοποιημένη στη γέφυρα αυτού του υπολογιστή.",
            StationError = "Ο σταθμός αρνήθηκε: {code}"
        },

        // ------------------------------------------------ Spanish
        ["es"] = new()
        {
            HandoffTitle = "Llevar la caja al teléfono",
            HandoffIntro = "Apunte la cámara del teléfono al QR. El teléfono se convertirá en una caja de esta estación y, si aún no tiene sesión, el inicio de sesión se aprueba aquí mismo.",
            HandoffApp = "App en el teléfono",
            AppPos = "Caja (DravaTra)",
            AppWaiter = "Camarero (Garvora Team)",
            NewQr = "Nuevo QR",
            QrExpires = "El QR es válido {sec} s más",
            QrExpired = "El QR caducó: muestre uno nuevo.",
            QrAppOnly = "Solo el escáner de la app lee este QR: actualice el puente para que lo lea la cámara del teléfono.",
            WaitingPhone = "Esperando el teléfono…",
            PhoneAsks = "El teléfono «{name}» pide conectarse",
            CompareCode = "Compare el código con la pantalla del teléfono:",
            WithLogin = "e iniciar sesión en la nube (código {code})",
            Checking = "Comprobando el inicio de sesión del teléfono…",
            AskAs = "¿Cómo iniciará sesión el teléfono?",
            AsDevice = "Como dispositivo del local",
            AsSelf = "Con mi cuenta",
            AsNone = "No iniciar sesión",
            ConfirmPhoneAndLogin = "Aprobar teléfono e inicio de sesión",
            ConfirmPhone = "Aprobar teléfono",
            Decline = "No es nuestro teléfono",
            Declined = "Teléfono rechazado.",
            DoneWithLogin = "El teléfono se conectó a la estación e inició sesión.",
            DonePaired = "El teléfono se conectó a la estación.",
            AdminCode = "Un responsable aprobará el inicio de sesión del teléfono en Admin: código {code}.",
            AdminCodeAlt = "QR de inicio de sesión del teléfono para Admin",
            NoBridge = "El puente de este PC no responde.",
            StationOff = "El modo estación está desactivado en el puente de este PC.",
            StationError = "La estación lo rechazó: {code}"
        },

        // ------------------------------------------------ Persian
        ["fa"] = new()
        {
            HandoffTitle = "بردن صندوق روی تلفن",
            HandoffIntro = "دوربین تلفن را به سمت QR بگیرید. تلفن صندوقِ این ایستگاه می\u200Cشود و اگر هنوز وارد نشده باشد، ورودش همین\u200Cجا تأیید می\u200Cشود.",
            HandoffApp = "برنامه روی تلفن",
            AppPos = "صندوق (DravaTra)",
            AppWaiter = "گارسون (Garvora Team)",
            NewQr = "QR جدید",
            QrExpires = "QR تا {sec} ثانیهٔ دیگر معتبر است",
            QrExpired = "QR منقضی شد — یک QR جدید نشان دهید.",
            QrAppOnly = "این QR را فقط اسکنر برنامه می\u200Cخواند: پل را به\u200Cروز کنید تا دوربین تلفن هم بخواند.",
            WaitingPhone = "در انتظار تلفن…",
            PhoneAsks = "تلفن «{name}» درخواست اتصال دارد",
            CompareCode = "کد را با صفحهٔ تلفن مقایسه کنید:",
            WithLogin = "و ورود به ابر (کد {code})",
            Checking = "در حال بررسی ورود تلفن…",
            AskAs = "تلفن چگونه وارد شود؟",
            AsDevice = "به\u200Cعنوان دستگاه محل",
            AsSelf = "با حساب من",
            AsNone = "وارد نشود",
            ConfirmPhoneAndLogin = "تأیید تلفن و ورود",
            ConfirmPhone = "تأیید تلفن",
            Decline = "تلفن ما نیست",
            Declined = "تلفن رد شد.",
            DoneWithLogin = "تلفن به ایستگاه وصل و وارد شد.",
            DonePaired = "تلفن به ایستگاه وصل شد.",
            AdminCode = "ورود تلفن را مدیر در Admin تأیید می\u200Cکند: کد {code}.",
            AdminCodeAlt = "QR ورود تلفن برای Admin",
            NoBridge = "پل این رایانه پاسخ نمی\u200Cدهد.",
            StationOff = "حالت ایستگاه در پل این رایانه خاموش است.",
            StationError = "ایستگاه رد کرد: {code}"
        },

        // ------------------------------------------------ Finnish
        ["fi"] = new()
        {
            HandoffTitle = "Kassa puhelimeen",
            HandoffIntro = "Osoita puhelimen kameralla QR-koodia. Puhelimesta tulee tämän aseman kassa, ja jos se ei ole vielä kirjautunut, kirjautuminen hyväksytään tässä.",
            HandoffApp = "Puhelimen sovellus",
            AppPos = "Kassa (DravaTra)",
            AppWaiter = "Tarjoilija (Garvora Team)",
            NewQr = "Uusi QR",
            QrExpires = "QR on voimassa vielä {sec} s",
            QrExpired = "QR-koodi vanheni – näytä uusi.",
            QrAppOnly = "Vain sovelluksen lukija lukee tämän QR-koodin: päivitä silta, jotta puhelimen kamera voi lukea sen.",
            WaitingPhone = "Odotetaan puhelinta…",
            PhoneAsks = "Puhelin ”{name}” pyytää yhteyttä",
            CompareCode = "Vertaa koodia puhelimen näyttöön:",
            WithLogin = "ja kirjautua pilveen (koodi {code})",
            Checking = "Tarkistetaan puhelimen kirjautumista…",
            AskAs = "Miten puhelin kirjautuu?",
            AsDevice = "Toimipisteen laitteena",
            AsSelf = "Omalla tililläni",
            AsNone = "Ei kirjautumista",
            ConfirmPhoneAndLogin = "Hyväksy puhelin ja kirjautuminen",
            ConfirmPhone = "Hyväksy puhelin",
            Decline = "Ei meidän puhelin",
            Declined = "Puhelin hylättiin.",
            DoneWithLogin = "Puhelin on yhdistetty asemaan ja kirjautunut.",
            DonePaired = "Puhelin on yhdistetty asemaan.",
            AdminCode = "Esihenkilö hyväksyy puhelimen kirjautumisen Adminissa: koodi {code}.",
            AdminCodeAlt = "Puhelimen kirjautumis-QR Adminia varten",
            NoBridge = "Tämän tietokoneen silta ei vastaa.",
            StationOff = "Asematila on pois päältä tämän tietokoneen sillassa.",
            StationError = "Asema hylkäsi: {code}"
        },

        // ------------------------------------------------ French
        ["fr"] = new()
        {
            HandoffTitle = "Prendre la caisse sur un téléphone",
            HandoffIntro = "Dirigez l'appareil photo du téléphone vers le QR. Le téléphone devient une caisse de cette station ; s'il n'est pas encore connecté, sa connexion est validée ici même.",
            HandoffApp = "Application sur le téléphone",
            AppPos = "Caisse (DravaTra)",
            AppWaiter = "Serveur (Garvora Team)",
            NewQr = "Nouveau QR",
            QrExpires = "QR valable encore {sec} s",
            QrExpired = "Le QR a expiré — affichez-en un nouveau.",
            QrAppOnly = "Seul le scanner de l'application lit ce QR : mettez à jour le pont pour que l'appareil photo du téléphone le lise.",
            WaitingPhone = "En attente du téléphone…",
            PhoneAsks = "Le téléphone « {name} » demande à se connecter",
            CompareCode = "Comparez le code avec l'écran du téléphone :",
            WithLogin = "et se connecter au cloud (code {code})",
            Checking = "Vérification de la connexion du téléphone…",
            AskAs = "Comment le téléphone doit-il se connecter ?",
            AsDevice = "Comme appareil de l'établissement",
            AsSelf = "Avec mon compte",
            AsNone = "Ne pas se connecter",
            ConfirmPhoneAndLogin = "Valider le téléphone et la connexion",
            ConfirmPhone = "Valider le téléphone",
            Decline = "Ce n'est pas notre téléphone",
            Declined = "Téléphone refusé.",
            DoneWithLogin = "Le téléphone est relié à la station et connecté.",
            DonePaired = "Le téléphone est relié à la station.",
            AdminCode = "Un responsable validera la connexion du téléphone dans Admin : code {code}.",
            AdminCodeAlt = "QR de connexion du téléphone pour Admin",
            NoBridge = "Le pont de ce PC ne répond pas.",
            StationOff = "Le mode station est désactivé dans le pont de ce PC.",
            StationError = "La station a refusé : {code}"
        },

        // ------------------------------------------------ Hebrew
        ["he"] = new()
        {
            HandoffTitle = "העברת הקופה לטלפון",
            HandoffIntro = "כוונו את מצלמת הטלפון אל קוד ה-QR. הטלפון יהפוך לקופה של התחנה הזו, ואם עדיין לא התחבר — ההתחברות תאושר כאן.",
            HandoffApp = "האפליקציה בטלפון",
            AppPos = "קופה (DravaTra)",
            AppWaiter = "מלצר (Garvora Team)",
            NewQr = "QR חדש",
            QrExpires = "ה-QR בתוקף עוד {sec} שנ׳",
            QrExpired = "תוקף ה-QR פג — הציגו חדש.",
            QrAppOnly = "רק סורק האפליקציה קורא QR זה: עדכנו את הגשר כדי שמצלמת הטלפון תקרא אותו.",
            WaitingPhone = "ממתינים לטלפון…",
            PhoneAsks = "הטלפון „{name}” מבקש להתחבר",
            CompareCode = "השוו את הקוד למסך הטלפון:",
            WithLogin = "ולהתחבר לענן (קוד {code})",
            Checking = "בודקים את התחברות הטלפון…",
            AskAs = "איך הטלפון יתחבר?",
            AsDevice = "כמכשיר של העסק",
            AsSelf = "עם החשבון שלי",
            AsNone = "לא להתחבר",
            ConfirmPhoneAndLogin = "אישור הטלפון וההתחברות",
            ConfirmPhone = "אישור הטלפון",
            Decline = "זה לא הטלפון שלנו",
            Declined = "הטלפון נדחה.",
            DoneWithLogin = "הטלפון חובר לתחנה והתחבר.",
            DonePaired = "הטלפון חובר לתחנה.",
            AdminCode = "מנהל יאשר את התחברות הטלפון ב-Admin: קוד {code}.",
            AdminCodeAlt = "QR התחברות הטלפון עבור Admin",
            NoBridge = "הגשר של מחשב זה אינו מגיב.",
            StationOff = "מצב תחנה כבוי בגשר של מחשב זה.",
            StationError = "התחנה סירבה: {code}"
        },

        // ------------------------------------------------ Hindi
        ["hi"] = new()
        {
            HandoffTitle = "कैश रजिस्टर फ़ोन पर ले जाएँ",
            HandoffIntro = "फ़ोन का कैमरा QR पर रखें। फ़ोन इस स्टेशन का कैश रजिस्टर बन जाएगा; अगर उसमें अभी साइन इन नहीं है, तो साइन इन यहीं स्वीकृत होगा।",
            HandoffApp = "फ़ोन पर ऐप",
            AppPos = "कैश रजिस्टर (DravaTra)",
            AppWaiter = "वेटर (Garvora Team)",
            NewQr = "नया QR",
            QrExpires = "QR अभी {sec} सेकंड मान्य है",
            QrExpired = "QR की अवधि समाप्त — नया दिखाएँ।",
            QrAppOnly = "यह QR केवल ऐप का स्कैनर पढ़ता है: ब्रिज अपडेट करें ताकि फ़ोन का कैमरा भी पढ़ सके।",
            WaitingPhone = "फ़ोन का इंतज़ार…",
            PhoneAsks = "फ़ोन “{name}” जुड़ना चाहता है",
            CompareCode = "कोड को फ़ोन की स्क्रीन से मिलाएँ:",
            WithLogin = "और क्लाउड में साइन इन (कोड {code})",
            Checking = "फ़ोन का साइन इन जाँचा जा रहा है…",
            AskAs = "फ़ोन किस रूप में साइन इन करे?",
            AsDevice = "स्थान के डिवाइस के रूप में",
            AsSelf = "मेरे खाते से",
            AsNone = "साइन इन न करें",
            ConfirmPhoneAndLogin = "फ़ोन और साइन इन स्वीकृत करें",
            ConfirmPhone = "फ़ोन स्वीकृत करें",
            Decline = "यह हमारा फ़ोन नहीं है",
            Declined = "फ़ोन अस्वीकार किया गया।",
            DoneWithLogin = "फ़ोन स्टेशन से जुड़ गया और साइन इन हो गया।",
            DonePaired = "फ़ोन स्टेशन से जुड़ गया।",
            AdminCode = "फ़ोन का साइन इन मैनेजर Admin में स्वीकृत करेगा: कोड {code}।",
            AdminCodeAlt = "Admin के लिए फ़ोन साइन इन QR",
            NoBridge = "इस पीसी का ब्रिज जवाब नहीं दे रहा।",
            StationOff = "इस पीसी के ब्रिज में स्टेशन मोड बंद है।",
            StationError = "स्टेशन ने मना किया: {code}"
        },

        // ------------------------------------------------ Croatian
        ["hr"] = new()
        {
            HandoffTitle = "Prenesi blagajnu na telefon",
            HandoffIntro = "Usmjerite kameru telefona prema QR kodu. Telefon postaje blagajna ove stanice, a ako još nije prijavljen, prijava se odobrava upravo ovdje.",
            HandoffApp = "Aplikacija na telefonu",
            AppPos = "Blagajna (DravaTra)",
            AppWaiter = "Konobar (Garvora Team)",
            NewQr = "Novi QR",
            QrExpires = "QR vrijedi još {sec} s",
            QrExpired = "QR je istekao — prikažite novi.",
            QrAppOnly = "Ovaj QR čita samo skener aplikacije: ažurirajte most kako bi ga čitala kamera telefona.",
            WaitingPhone = "Čekamo telefon…",
            PhoneAsks = "Telefon „{name}” traži povezivanje",
            CompareCode = "Usporedite kod sa zaslonom telefona:",
            WithLogin = "i prijava u oblak (kod {code})",
            Checking = "Provjeravamo prijavu telefona…",
            AskAs = "Kako da se telefon prijavi?",
            AsDevice = "Kao uređaj objekta",
            AsSelf = "Mojim računom",
            AsNone = "Bez prijave",
            ConfirmPhoneAndLogin = "Odobri telefon i prijavu",
            ConfirmPhone = "Odobri telefon",
            Decline = "Ovo nije naš telefon",
            Declined = "Telefon je odbijen.",
            DoneWithLogin = "Telefon je povezan sa stanicom i prijavljen.",
            DonePaired = "Telefon je povezan sa stanicom.",
            AdminCode = "Prijavu telefona odobrit će voditelj u Adminu: kod {code}.",
            AdminCodeAlt = "QR prijave telefona za Admin",
            NoBridge = "Most ovog računala ne odgovara.",
            StationOff = "Način rada stanice isključen je u mostu ovog računala.",
            StationError = "Stanica je odbila: {code}"
        },

        // ------------------------------------------------ Hungarian
        ["hu"] = new()
        {
            HandoffTitle = "Kassza a telefonra",
            HandoffIntro = "Irányítsa a telefon kameráját a QR-kódra. A telefon az állomás kasszája lesz, és ha még nincs bejelentkezve, a bejelentkezést itt jóváhagyhatja.",
            HandoffApp = "Alkalmazás a telefonon",
            AppPos = "Kassza (DravaTra)",
            AppWaiter = "Pincér (Garvora Team)",
            NewQr = "Új QR",
            QrExpires = "A QR még {sec} mp-ig érvényes",
            QrExpired = "A QR lejárt – jelenítsen meg újat.",
            QrAppOnly = "Ezt a QR-t csak az alkalmazás olvasója olvassa: frissítse a hidat, hogy a telefon kamerája is olvassa.",
            WaitingPhone = "Várjuk a telefont…",
            PhoneAsks = "A(z) „{name}” telefon csatlakozást kér",
            CompareCode = "Vesse össze a kódot a telefon kijelzőjével:",
            WithLogin = "és belépés a felhőbe (kód: {code})",
            Checking = "A telefon bejelentkezésének ellenőrzése…",
            AskAs = "Hogyan jelentkezzen be a telefon?",
            AsDevice = "A hely eszközeként",
            AsSelf = "A saját fiókommal",
            AsNone = "Ne jelentkezzen be",
            ConfirmPhoneAndLogin = "Telefon és bejelentkezés jóváhagyása",
            ConfirmPhone = "Telefon jóváhagyása",
            Decline = "Nem a mi telefonunk",
            Declined = "A telefon elutasítva.",
            DoneWithLogin = "A telefon csatlakozott az állomáshoz és bejelentkezett.",
            DonePaired = "A telefon csatlakozott az állomáshoz.",
            AdminCode = "A telefon bejelentkezését egy vezető hagyja jóvá az Adminban: kód {code}.",
            AdminCodeAlt = "A telefon bejelentkezési QR-je az Adminhoz",
            NoBridge = "A számítógép hídja nem válaszol.",
            StationOff = "Az állomás mód ki van kapcsolva a számítógép hídjában.",
            StationError = "Az állomás elutasította: {code}"
        },

        // ------------------------------------------------ Armenian
        ["hy"] = new()
        {
            HandoffTitle = "Դրամարկղը վերցնել հեռախոսով",
            HandoffIntro = "Հեռախոսի տեսախցիկն ուղղեք QR-ին։ Հեռախոսը կդառնա այս կայանի դրամարկղ, իսկ եթե դեռ մուտք չի գործել, մուտքը կհաստատվի հենց այստեղ։",
            HandoffApp = "Հավելված հեռախոսում",
            AppPos = "Դրամարկղ (DravaTra)",
            AppWaiter = "Մատուցող (Garvora Team)",
            NewQr = "Նոր QR",
            QrExpires = "QR-ը գործում է ևս {sec} վ",
            QrExpired = "QR-ի ժամկետն անցել է — ցույց տվեք նորը։",
            QrAppOnly = "Այս QR-ը կարդում է միայն հավելվածի սկաները. թարմացրեք կամուրջը, որպեսզի կարդա նաև հեռախոսի տեսախցիկը։",
            WaitingPhone = "Սպասում ենք հեռախոսին…",
            PhoneAsks = "«{name}» հեռախոսը խնդրում է միանալ",
            CompareCode = "Համեմատեք կոդը հեռախոսի էկրանի հետ՝",
            WithLogin = "և մուտք գործել ամպ (կոդ {code})",
            Checking = "Ստուգում ենք հեռախոսի մուտքը…",
            AskAs = "Ինչպե՞ս մուտք գործի հեռախոսը",
            AsDevice = "Որպես կետի սարք",
            AsSelf = "Իմ հաշվով",
            AsNone = "Մուտք չգործել",
            ConfirmPhoneAndLogin = "Հաստատել հեռախոսը և մուտքը",
            ConfirmPhone = "Հաստատել հեռախոսը",
            Decline = "Սա մեր հեռախոսը չէ",
            Declined = "Հեռախոսը մերժվեց։",
            DoneWithLogin = "Հեռախոսը միացավ կայանին և մուտք գործեց։",
            DonePaired = "Հեռախոսը միացավ կայանին։",
            AdminCode = "Հեռախոսի մուտքը կհաստատի ղեկավարը Admin-ում՝ կոդ {code}։",
            AdminCodeAlt = "Հեռախոսի մուտքի QR Admin-ի համար",
            NoBridge = "Այս համակարգչի կամուրջը չի պատասխանում։",
            StationOff = "Այս համակարգչի կամրջում կայանի ռեժիմն անջատված է։",
            StationError = "Կայանը մերժեց՝ {code}"
        },

        // ------------------------------------------------ Indonesian
        ["id"] = new()
        {
            HandoffTitle = "Pindahkan kasir ke ponsel",
            HandoffIntro = "Arahkan kamera ponsel ke QR. Ponsel menjadi kasir stasiun ini; jika belum masuk, login-nya disetujui di sini juga.",
            HandoffApp = "Aplikasi di ponsel",
            AppPos = "Kasir (DravaTra)",
            AppWaiter = "Pelayan (Garvora Team)",
            NewQr = "QR baru",
            QrExpires = "QR berlaku {sec} dtk lagi",
            QrExpired = "QR kedaluwarsa — tampilkan yang baru.",
            QrAppOnly = "QR ini hanya terbaca pemindai aplikasi: perbarui bridge agar kamera ponsel bisa membacanya.",
            WaitingPhone = "Menunggu ponsel…",
            PhoneAsks = "Ponsel “{name}” meminta terhubung",
            CompareCode = "Cocokkan kode dengan layar ponsel:",
            WithLogin = "dan masuk ke cloud (kode {code})",
            Checking = "Memeriksa login ponsel…",
            AskAs = "Bagaimana ponsel masuk?",
            AsDevice = "Sebagai perangkat lokasi",
            AsSelf = "Dengan akun saya",
            AsNone = "Jangan masuk",
            ConfirmPhoneAndLogin = "Setujui ponsel dan login",
            ConfirmPhone = "Setujui ponsel",
            Decline = "Bukan ponsel kami",
            Declined = "Ponsel ditolak.",
            DoneWithLogin = "Ponsel terhubung ke stasiun dan sudah masuk.",
            DonePaired = "Ponsel terhubung ke stasiun.",
            AdminCode = "Manajer akan menyetujui login ponsel di Admin: kode {code}.",
            AdminCodeAlt = "QR login ponsel untuk Admin",
            NoBridge = "Bridge di PC ini tidak merespons.",
            StationOff = "Mode stasiun nonaktif di bridge PC ini.",
            StationError = "Stasiun menolak: {code}"
        },

        // ------------------------------------------------ Italian
        ["it"] = new()
        {
            HandoffTitle = "Porta la cassa sul telefono",
            HandoffIntro = "Inquadra il QR con la fotocamera del telefono. Il telefono diventa una cassa di questa stazione e, se non ha ancora effettuato l'accesso, l'accesso viene approvato qui.",
            HandoffApp = "App sul telefono",
            AppPos = "Cassa (DravaTra)",
            AppWaiter = "Cameriere (Garvora Team)",
            NewQr = "Nuovo QR",
            QrExpires = "QR valido ancora {sec} s",
            QrExpired = "Il QR è scaduto: mostrane uno nuovo.",
            QrAppOnly = "Solo lo scanner dell'app legge questo QR: aggiorna il bridge perché lo legga la fotocamera del telefono.",
            WaitingPhone = "In attesa del telefono…",
            PhoneAsks = "Il telefono «{name}» chiede di collegarsi",
            CompareCode = "Confronta il codice con lo schermo del telefono:",
            WithLogin = "e accedere al cloud (codice {code})",
            Checking = "Verifica dell'accesso del telefono…",
            AskAs = "Come deve accedere il telefono?",
            AsDevice = "Come dispositivo del locale",
            AsSelf = "Con il mio account",
            AsNone = "Non accedere",
            ConfirmPhoneAndLogin = "Approva telefono e accesso",
            ConfirmPhone = "Approva telefono",
            Decline = "Non è il nostro telefono",
            Declined = "Telefono rifiutato.",
            DoneWithLogin = "Il telefono è collegato alla stazione e ha effettuato l'accesso.",
            DonePaired = "Il telefono è collegato alla stazione.",
            AdminCode = "Un responsabile approverà l'accesso del telefono in Admin: codice {code}.",
            AdminCodeAlt = "QR di accesso del telefono per Admin",
            NoBridge = "Il bridge di questo PC non risponde.",
            StationOff = "La modalità stazione è disattivata nel bridge di questo PC.",
            StationError = "La stazione ha rifiutato: {code}"
        },

        // ------------------------------------------------ Japanese
        ["ja"] = new()
        {
            HandoffTitle = "レジをスマートフォンへ",
            HandoffIntro = "スマートフォンのカメラをQRコードに向けてください。スマートフォンがこのステーションのレジになり、まだサインインしていなければここでサインインを承認します。",
            HandoffApp = "スマートフォンのアプリ",
            AppPos = "レジ（DravaTra）",
            AppWaiter = "ホール係（Garvora Team）",
            NewQr = "新しいQRコード",
            QrExpires = "QRコードの有効期限まで {sec} 秒",
            QrExpired = "QRコードの有効期限が切れました。新しいものを表示してください。",
            QrAppOnly = "このQRコードはアプリのスキャナーでしか読めません。スマートフォンのカメラで読めるようにブリッジを更新してください。",
            WaitingPhone = "スマートフォンを待っています…",
            PhoneAsks = "スマートフォン「{name}」が接続を求めています",
            CompareCode = "スマートフォンの画面のコードと照合してください：",
            WithLogin = "とクラウドへのサインイン（コード {code}）",
            Checking = "スマートフォンのサインインを確認中…",
            AskAs = "スマートフォンはどのようにサインインしますか？",
            AsDevice = "店舗の端末として",
            AsSelf = "自分のアカウントで",
            AsNone = "サインインしない",
            ConfirmPhoneAndLogin = "スマートフォンとサインインを承認",
            ConfirmPhone = "スマートフォンを承認",
            Decline = "当店のスマートフォンではない",
            Declined = "スマートフォンを拒否しました。",
            DoneWithLogin = "スマートフォンがステーションに接続し、サインインしました。",
            DonePaired = "スマートフォンがステーションに接続しました。",
            AdminCode = "スマートフォンのサインインは管理者がAdminで承認します：コード {code}。",
            AdminCodeAlt = "Admin用のスマートフォンのサインインQRコード",
            NoBridge = "このPCのブリッジが応答しません。",
            StationOff = "このPCのブリッジでステーションモードがオフです。",
            StationError = "ステーションが拒否しました：{code}"
        },

        // ------------------------------------------------ Georgian
        ["ka"] = new()
        {
            HandoffTitle = "სალაროს ტელეფონზე გადატანა",
            HandoffIntro = "მიმართეთ ტელეფონის კამერა QR-ს. ტელეფონი ამ სადგურის სალარო გახდება, ხოლო თუ ჯერ არ არის შესული, შესვლა აქვე დადასტურდება.",
            HandoffApp = "აპლიკაცია ტელეფონზე",
            AppPos = "სალარო (DravaTra)",
            AppWaiter = "მიმტანი (Garvora Team)",
            NewQr = "ახალი QR",
            QrExpires = "QR მოქმედებს კიდევ {sec} წმ",
            QrExpired = "QR-ს ვადა გაუვიდა — აჩვენეთ ახალი.",
            QrAppOnly = "ამ QR-ს მხოლოდ აპლიკაციის სკანერი კითხულობს: განაახლეთ ხიდი, რომ ტელეფონის კამერამაც წაიკითხოს.",
            WaitingPhone = "ველოდებით ტელეფონს…",
            PhoneAsks = "ტელეფონი „{name}“ ითხოვს დაკავშირებას",
            CompareCode = "შეადარეთ კოდი ტელეფონის ეკრანს:",
            WithLogin = "და ღრუბელში შესვლა (კოდი {code})",
            Checking = "ვამოწმებთ ტელეფონის შესვლას…",
            AskAs = "როგორ შევიდეს ტელეფონი?",
            AsDevice = "როგორც ობიექტის მოწყობილობა",
            AsSelf = "ჩემი ანგარიშით",
            AsNone = "არ შევიდეს",
            ConfirmPhoneAndLogin = "ტელეფონისა და შესვლის დადასტურება",
            ConfirmPhone = "ტელეფონის დადასტურება",
            Decline = "ეს ჩვენი ტელეფონი არ არის",
            Declined = "ტელეფონი უარყოფილია.",
            DoneWithLogin = "ტელეფონი სადგურთან დაკავშირდა და შევიდა.",
            DonePaired = "ტელეფონი სადგურთან დაკავშირდა.",
            AdminCode = "ტელეფონის შესვლას მენეჯერი Admin-ში დაადასტურებს: კოდი {code}.",
            AdminCodeAlt = "ტელეფონის შესვლის QR Admin-ისთვის",
            NoBridge = "ამ კომპიუტერის ხიდი არ პასუხობს.",
            StationOff = "ამ კომპიუტერის ხიდში სადგურის რეჟიმი გამორთულია.",
            StationError = "სადგურმა უარი თქვა: {code}"
        },

        // ------------------------------------------------ Kazakh
        ["kk"] = new()
        {
            HandoffTitle = "Кассаны телефонға алу",
            HandoffIntro = "Телефон камерасын QR-ға бағыттаңыз. Телефон осы станцияның кассасы болады; әлі кірмеген болса, кіру осы жерде расталады.",
            HandoffApp = "Телефондағы қолданба",
            AppPos = "Касса (DravaTra)",
            AppWaiter = "Даяшы (Garvora Team)",
            NewQr = "Жаңа QR",
            QrExpires = "QR тағы {sec} с жарамды",
            QrExpired = "QR мерзімі өтті — жаңасын көрсетіңіз.",
            QrAppOnly = "Бұл QR-ды тек қолданба сканері оқиды: телефон камерасы оқуы үшін көпірді жаңартыңыз.",
            WaitingPhone = "Телефонды күтудеміз…",
            PhoneAsks = "«{name}» телефоны қосылуды сұрайды",
            CompareCode = "Кодты телефон экранымен салыстырыңыз:",
            WithLogin = "және бұлтқа кіру (код {code})",
            Checking = "Телефонның кіруі тексерілуде…",
            AskAs = "Телефон қалай кірсін?",
            AsDevice = "Нүкте құрылғысы ретінде",
            AsSelf = "Менің есептік жазбаммен",
            AsNone = "Кірмесін",
            ConfirmPhoneAndLogin = "Телефон мен кіруді растау",
            ConfirmPhone = "Телефонды растау",
            Decline = "Бұл біздің телефон емес",
            Declined = "Телефон қабылданбады.",
            DoneWithLogin = "Телефон станцияға қосылып, кірді.",
            DonePaired = "Телефон станцияға қосылды.",
            AdminCode = "Телефонның кіруін басшы Admin-де растайды: код {code}.",
            AdminCodeAlt = "Admin үшін телефонның кіру QR-ы",
            NoBridge = "Осы компьютердің көпірі жауап бермейді.",
            StationOff = "Осы компьютердің көпірінде станция режимі өшірулі.",
            StationError = "Станция бас тартты: {code}"
        },

        // ------------------------------------------------ Korean
        ["ko"] = new()
        {
            HandoffTitle = "계산대를 휴대폰으로 가져가기",
            HandoffIntro = "휴대폰 카메라를 QR 코드에 대세요. 휴대폰이 이 스테이션의 계산대가 되며, 아직 로그인하지 않았다면 여기서 로그인을 승인합니다.",
            HandoffApp = "휴대폰 앱",
            AppPos = "계산대(DravaTra)",
            AppWaiter = "서버(Garvora Team)",
            NewQr = "새 QR 코드",
            QrExpires = "QR 코드 {sec}초 동안 유효",
            QrExpired = "QR 코드가 만료되었습니다. 새로 표시하세요.",
            QrAppOnly = "이 QR 코드는 앱 스캐너만 읽을 수 있습니다. 휴대폰 카메라로 읽으려면 브리지를 업데이트하세요.",
            WaitingPhone = "휴대폰을 기다리는 중…",
            PhoneAsks = "휴대폰 「{name}」이(가) 연결을 요청합니다",
            CompareCode = "휴대폰 화면의 코드와 비교하세요:",
            WithLogin = "및 클라우드 로그인(코드 {code})",
            Checking = "휴대폰 로그인을 확인하는 중…",
            AskAs = "휴대폰을 어떻게 로그인할까요?",
            AsDevice = "매장 기기로",
            AsSelf = "내 계정으로",
            AsNone = "로그인하지 않음",
            ConfirmPhoneAndLogin = "휴대폰과 로그인 승인",
            ConfirmPhone = "휴대폰 승인",
            Decline = "우리 휴대폰이 아님",
            Declined = "휴대폰을 거부했습니다.",
            DoneWithLogin = "휴대폰이 스테이션에 연결되고 로그인했습니다.",
            DonePaired = "휴대폰이 스테이션에 연결되었습니다.",
            AdminCode = "휴대폰 로그인은 관리자가 Admin에서 승인합니다: 코드 {code}.",
            AdminCodeAlt = "Admin용 휴대폰 로그인 QR",
            NoBridge = "이 PC의 브리지가 응답하지 않습니다.",
            StationOff = "이 PC의 브리지에서 스테이션 모드가 꺼져 있습니다.",
            StationError = "스테이션이 거부함: {code}"
        },

        // ------------------------------------------------ Lithuanian
        ["lt"] = new()
        {
            HandoffTitle = "Perkelti kasą į telefoną",
            HandoffIntro = "Nukreipkite telefono kamerą į QR kodą. Telefonas taps šios stoties kasa, o jei dar neprisijungęs, prisijungimas patvirtinamas čia pat.",
            HandoffApp = "Programėlė telefone",
            AppPos = "Kasa (DravaTra)",
            AppWaiter = "Padavėjas (Garvora Team)",
            NewQr = "Naujas QR",
            QrExpires = "QR galioja dar {sec} s",
            QrExpired = "QR nebegalioja — parodykite naują.",
            QrAppOnly = "Šį QR nuskaito tik programėlės skaitytuvas: atnaujinkite tiltą, kad jį nuskaitytų telefono kamera.",
            WaitingPhone = "Laukiame telefono…",
            PhoneAsks = "Telefonas „{name}“ prašo prisijungti",
            CompareCode = "Palyginkite kodą su telefono ekranu:",
            WithLogin = "ir prisijungti prie debesies (kodas {code})",
            Checking = "Tikrinamas telefono prisijungimas…",
            AskAs = "Kaip prisijungs telefonas?",
            AsDevice = "Kaip vietos įrenginys",
            AsSelf = "Mano paskyra",
            AsNone = "Neprisijungti",
            ConfirmPhoneAndLogin = "Patvirtinti telefoną ir prisijungimą",
            ConfirmPhone = "Patvirtinti telefoną",
            Decline = "Tai ne mūsų telefonas",
            Declined = "Telefonas atmestas.",
            DoneWithLogin = "Telefonas prijungtas prie stoties ir prisijungė.",
            DonePaired = "Telefonas prijungtas prie stoties.",
            AdminCode = "Telefono prisijungimą patvirtins vadovas Admin: kodas {code}.",
            AdminCodeAlt = "Telefono prisijungimo QR, skirtas Admin",
            NoBridge = "Šio kompiuterio tiltas neatsako.",
            StationOff = "Šio kompiuterio tilte stoties režimas išjungtas.",
            StationError = "Stotis atsisakė: {code}"
        },

        // ------------------------------------------------ Macedonian
        ["mk"] = new()
        {
            HandoffTitle = "Пренеси ја касата на телефон",
            HandoffIntro = "Насочете ја камерата на телефонот кон QR. Телефонот станува каса на оваа станица, а ако сè уште не е најавен, најавата се одобрува токму тука.",
            HandoffApp = "Апликација на телефонот",
            AppPos = "Каса (DravaTra)",
            AppWaiter = "Келнер (Garvora Team)",
            NewQr = "Нов QR",
            QrExpires = "QR важи уште {sec} с",
            QrExpired = "QR истече — прикажете нов.",
            QrAppOnly = "Овој QR го чита само скенерот на апликацијата: ажурирајте го мостот за да го чита камерата на телефонот.",
            WaitingPhone = "Го чекаме телефонот…",
            PhoneAsks = "Телефонот „{name}“ бара поврзување",
            CompareCode = "Споредете го кодот со екранот на телефонот:",
            WithLogin = "и најава во облакот (код {code})",
            Checking = "Ја проверуваме најавата на телефонот…",
            AskAs = "Како да се најави телефонот?",
            AsDevice = "Како уред на објектот",
            AsSelf = "Со мојата сметка",
            AsNone = "Без најава",
            ConfirmPhoneAndLogin = "Одобри телефон и најава",
            ConfirmPhone = "Одобри телефон",
            Decline = "Ова не е наш телефон",
            Declined = "Телефонот е одбиен.",
            DoneWithLogin = "Телефонот е поврзан со станицата и најавен.",
            DonePaired = "Телефонот е поврзан со станицата.",
            AdminCode = "Најавата на телефонот ќе ја одобри раководител во Admin: код {code}.",
            AdminCodeAlt = "QR за најава на телефон за Admin",
            NoBridge = "Мостот на овој компјутер не одговара.",
            StationOff = "Режимот станица е исклучен во мостот на овој компјутер.",
            StationError = "Станицата одби: {code}"
        },

        // ------------------------------------------------ Malay
        ["ms"] = new()
        {
            HandoffTitle = "Bawa kaunter ke telefon",
            HandoffIntro = "Halakan kamera telefon ke QR. Telefon menjadi kaunter stesen ini; jika belum log masuk, log masuknya diluluskan di sini juga.",
            HandoffApp = "Aplikasi pada telefon",
            AppPos = "Kaunter (DravaTra)",
            AppWaiter = "Pelayan (Garvora Team)",
            NewQr = "QR baharu",
            QrExpires = "QR sah {sec} saat lagi",
            QrExpired = "QR telah tamat tempoh — tunjukkan yang baharu.",
            QrAppOnly = "Hanya pengimbas aplikasi membaca QR ini: kemas kini jambatan supaya kamera telefon dapat membacanya.",
            WaitingPhone = "Menunggu telefon…",
            PhoneAsks = "Telefon “{name}” meminta untuk bersambung",
            CompareCode = "Bandingkan kod dengan skrin telefon:",
            WithLogin = "dan log masuk ke awan (kod {code})",
            Checking = "Menyemak log masuk telefon…",
            AskAs = "Bagaimana telefon log masuk?",
            AsDevice = "Sebagai peranti premis",
            AsSelf = "Dengan akaun saya",
            AsNone = "Jangan log masuk",
            ConfirmPhoneAndLogin = "Luluskan telefon dan log masuk",
            ConfirmPhone = "Luluskan telefon",
            Decline = "Bukan telefon kami",
            Declined = "Telefon ditolak.",
            DoneWithLogin = "Telefon disambungkan ke stesen dan telah log masuk.",
            DonePaired = "Telefon disambungkan ke stesen.",
            AdminCode = "Pengurus akan meluluskan log masuk telefon dalam Admin: kod {code}.",
            AdminCodeAlt = "QR log masuk telefon untuk Admin",
            NoBridge = "Jambatan PC ini tidak bertindak balas.",
            StationOff = "Mod stesen dimatikan dalam jambatan PC ini.",
            StationError = "Stesen menolak: {code}"
        },

        // ------------------------------------------------ Maltese
        ["mt"] = new()
        {
            HandoffTitle = "Ħu l-kaxxa fuq it-telefown",
            HandoffIntro = "Ipponta l-kamera tat-telefown lejn il-QR. It-telefown isir kaxxa ta’ dan l-istazzjon; jekk għadu mhux dieħel, id-dħul jiġi approvat hawn.",
            HandoffApp = "App fuq it-telefown",
            AppPos = "Kaxxa (DravaTra)",
            AppWaiter = "Wejter (Garvora Team)",
            NewQr = "QR ġdid",
            QrExpires = "Il-QR validu għal {sec} s oħra",
            QrExpired = "Il-QR skada — uri wieħed ġdid.",
            QrAppOnly = "Dan il-QR jaqrah biss l-iskaner tal-app: aġġorna l-bridge biex jaqrah il-kamera tat-telefown.",
            WaitingPhone = "Qed nistennew it-telefown…",
            PhoneAsks = "It-telefown “{name}” qed jitlob li jikkonnettja",
            CompareCode = "Qabbel il-kodiċi mal-iskrin tat-telefown:",
            WithLogin = "u jidħol fil-cloud (kodiċi {code})",
            Checking = "Qed niċċekkjaw id-dħul tat-telefown…",
            AskAs = "Kif għandu jidħol it-telefown?",
            AsDevice = "Bħala apparat tal-post",
            AsSelf = "Bil-kont tiegħi",
            AsNone = "Tidħolx",
            ConfirmPhoneAndLogin = "Approva t-telefown u d-dħul",
            ConfirmPhone = "Approva t-telefown",
            Decline = "Mhux it-telefown tagħna",
            Declined = "It-telefown ġie rrifjutat.",
            DoneWithLogin = "It-telefown ikkonnettja mal-istazzjon u daħal.",
            DonePaired = "It-telefown ikkonnettja mal-istazzjon.",
            AdminCode = "Id-dħul tat-telefown japprovah maniġer fl-Admin: kodiċi {code}.",
            AdminCodeAlt = "QR tad-dħul tat-telefown għall-Admin",
            NoBridge = "Il-bridge ta’ dan il-PC mhux qed iwieġeb.",
            StationOff = "Il-modalità ta’ stazzjon hija mitfija fil-bridge ta’ dan il-PC.",
            StationError = "L-istazzjon irrifjuta: {code}"
        },

        // ------------------------------------------------ Dutch
        ["nl"] = new()
        {
            HandoffTitle = "Kassa naar de telefoon",
            HandoffIntro = "Richt de camera van de telefoon op de QR-code. De telefoon wordt een kassa van dit station; is hij nog niet aangemeld, dan keur je de aanmelding hier goed.",
            HandoffApp = "App op de telefoon",
            AppPos = "Kassa (DravaTra)",
            AppWaiter = "Bediening (Garvora Team)",
            NewQr = "Nieuwe QR",
            QrExpires = "QR nog {sec} s geldig",
            QrExpired = "De QR is verlopen — toon een nieuwe.",
            QrAppOnly = "Alleen de scanner van de app leest deze QR: werk de bridge bij zodat de telefooncamera hem leest.",
            WaitingPhone = "Wachten op de telefoon…",
            PhoneAsks = "Telefoon ‘{name}’ vraagt om verbinding",
            CompareCode = "Vergelijk de code met het scherm van de telefoon:",
            WithLogin = "en aanmelden in de cloud (code {code})",
            Checking = "Aanmelding van de telefoon controleren…",
            AskAs = "Hoe meldt de telefoon zich aan?",
            AsDevice = "Als apparaat van de locatie",
            AsSelf = "Met mijn account",
            AsNone = "Niet aanmelden",
            ConfirmPhoneAndLogin = "Telefoon en aanmelding goedkeuren",
            ConfirmPhone = "Telefoon goedkeuren",
            Decline = "Niet onze telefoon",
            Declined = "Telefoon geweigerd.",
            DoneWithLogin = "De telefoon is met het station verbonden en aangemeld.",
            DonePaired = "De telefoon is met het station verbonden.",
            AdminCode = "Een leidinggevende keurt de aanmelding van de telefoon goed in Admin: code {code}.",
            AdminCodeAlt = "Aanmeld-QR van de telefoon voor Admin",
            NoBridge = "De bridge van deze pc reageert niet.",
            StationOff = "De stationsmodus staat uit in de bridge van deze pc.",
            StationError = "Het station weigerde: {code}"
        },

        // ------------------------------------------------ Norwegian
        ["no"] = new()
        {
            HandoffTitle = "Ta kassen til telefonen",
            HandoffIntro = "Rett telefonkameraet mot QR-koden. Telefonen blir en kasse for denne stasjonen, og er den ikke logget inn ennå, godkjennes innloggingen her.",
            HandoffApp = "App på telefonen",
            AppPos = "Kasse (DravaTra)",
            AppWaiter = "Servitør (Garvora Team)",
            NewQr = "Ny QR",
            QrExpires = "QR-koden gjelder {sec} s til",
            QrExpired = "QR-koden er utløpt – vis en ny.",
            QrAppOnly = "Bare appens skanner leser denne QR-koden: oppdater broen så telefonkameraet kan lese den.",
            WaitingPhone = "Venter på telefonen…",
            PhoneAsks = "Telefonen «{name}» vil koble til",
            CompareCode = "Sammenlign koden med telefonskjermen:",
            WithLogin = "og logge inn i skyen (kode {code})",
            Checking = "Sjekker telefonens innlogging…",
            AskAs = "Hvordan skal telefonen logge inn?",
            AsDevice = "Som enhet for stedet",
            AsSelf = "Med kontoen min",
            AsNone = "Ikke logg inn",
            ConfirmPhoneAndLogin = "Godkjenn telefon og innlogging",
            ConfirmPhone = "Godkjenn telefonen",
            Decline = "Ikke vår telefon",
            Declined = "Telefonen ble avvist.",
            DoneWithLogin = "Telefonen er koblet til stasjonen og logget inn.",
            DonePaired = "Telefonen er koblet til stasjonen.",
            AdminCode = "En leder godkjenner telefonens innlogging i Admin: kode {code}.",
            AdminCodeAlt = "Telefonens innloggings-QR for Admin",
            NoBridge = "Broen på denne PC-en svarer ikke.",
            StationOff = "Stasjonsmodus er slått av i broen på denne PC-en.",
            StationError = "Stasjonen avviste: {code}"
        },

        // ------------------------------------------------ Polish
        ["pl"] = new()
        {
            HandoffTitle = "Przenieś kasę na telefon",
            HandoffIntro = "Skieruj aparat telefonu na kod QR. Telefon stanie się kasą tej stacji, a jeśli nie jest jeszcze zalogowany, logowanie zatwierdzisz tutaj.",
            HandoffApp = "Aplikacja na telefonie",
            AppPos = "Kasa (DravaTra)",
            AppWaiter = "Kelner (Garvora Team)",
            NewQr = "Nowy QR",
            QrExpires = "QR ważny jeszcze {sec} s",
            QrExpired = "Kod QR wygasł — pokaż nowy.",
            QrAppOnly = "Ten kod QR odczyta tylko skaner aplikacji: zaktualizuj mostek, by odczytał go aparat telefonu.",
            WaitingPhone = "Czekamy na telefon…",
            PhoneAsks = "Telefon „{name}” prosi o połączenie",
            CompareCode = "Porównaj kod z ekranem telefonu:",
            WithLogin = "i zalogować się do chmury (kod {code})",
            Checking = "Sprawdzanie logowania telefonu…",
            AskAs = "Jak ma się zalogować telefon?",
            AsDevice = "Jako urządzenie lokalu",
            AsSelf = "Na moje konto",
            AsNone = "Nie logować",
            ConfirmPhoneAndLogin = "Zatwierdź telefon i logowanie",
            ConfirmPhone = "Zatwierdź telefon",
            Decline = "To nie nasz telefon",
            Declined = "Telefon odrzucony.",
            DoneWithLogin = "Telefon połączył się ze stacją i zalogował.",
            DonePaired = "Telefon połączył się ze stacją.",
            AdminCode = "Logowanie telefonu zatwierdzi kierownik w Admin: kod {code}.",
            AdminCodeAlt = "Kod QR logowania telefonu dla Admin",
            NoBridge = "Mostek tego komputera nie odpowiada.",
            StationOff = "Tryb stacji jest wyłączony w mostku tego komputera.",
            StationError = "Stacja odmówiła: {code}"
        },

        // ------------------------------------------------ Portuguese
        ["pt"] = new()
        {
            HandoffTitle = "Levar o caixa para o telemóvel",
            HandoffIntro = "Aponte a câmara do telemóvel para o QR. O telemóvel passa a ser um caixa desta estação e, se ainda não tiver sessão, a entrada é aprovada aqui mesmo.",
            HandoffApp = "App no telemóvel",
            AppPos = "Caixa (DravaTra)",
            AppWaiter = "Empregado (Garvora Team)",
            NewQr = "Novo QR",
            QrExpires = "QR válido por mais {sec} s",
            QrExpired = "O QR expirou — mostre um novo.",
            QrAppOnly = "Só o leitor da app lê este QR: atualize a ponte para que a câmara do telemóvel o leia.",
            WaitingPhone = "À espera do telemóvel…",
            PhoneAsks = "O telemóvel «{name}» pede para ligar",
            CompareCode = "Compare o código com o ecrã do telemóvel:",
            WithLogin = "e entrar na nuvem (código {code})",
            Checking = "A verificar a entrada do telemóvel…",
            AskAs = "Como deve o telemóvel entrar?",
            AsDevice = "Como dispositivo do local",
            AsSelf = "Com a minha conta",
            AsNone = "Não entrar",
            ConfirmPhoneAndLogin = "Aprovar telemóvel e entrada",
            ConfirmPhone = "Aprovar telemóvel",
            Decline = "Não é o nosso telemóvel",
            Declined = "Telemóvel recusado.",
            DoneWithLogin = "O telemóvel ligou-se à estação e entrou.",
            DonePaired = "O telemóvel ligou-se à estação.",
            AdminCode = "Um responsável aprovará a entrada do telemóvel no Admin: código {code}.",
            AdminCodeAlt = "QR de entrada do telemóvel para o Admin",
            NoBridge = "A ponte deste PC não responde.",
            StationOff = "O modo estação está desligado na ponte deste PC.",
            StationError = "A estação recusou: {code}"
        },

        // ------------------------------------------------ Romanian
        ["ro"] = new()
        {
            HandoffTitle = "Ia casa pe telefon",
            HandoffIntro = "Îndreptați camera telefonului spre codul QR. Telefonul devine o casă a acestei stații, iar dacă nu e încă conectat, conectarea se aprobă chiar aici.",
            HandoffApp = "Aplicația de pe telefon",
            AppPos = "Casă (DravaTra)",
            AppWaiter = "Ospătar (Garvora Team)",
            NewQr = "QR nou",
            QrExpires = "QR valabil încă {sec} s",
            QrExpired = "Codul QR a expirat — afișați unul nou.",
            QrAppOnly = "Doar scanerul aplicației citește acest QR: actualizați puntea ca să-l citească și camera telefonului.",
            WaitingPhone = "Așteptăm telefonul…",
            PhoneAsks = "Telefonul „{name}” cere să se conecteze",
            CompareCode = "Comparați codul cu ecranul telefonului:",
            WithLogin = "și conectare la cloud (cod {code})",
            Checking = "Verificăm conectarea telefonului…",
            AskAs = "Cum să se conecteze telefonul?",
            AsDevice = "Ca dispozitiv al locației",
            AsSelf = "Cu contul meu",
            AsNone = "Fără conectare",
            ConfirmPhoneAndLogin = "Aprobă telefonul și conectarea",
            ConfirmPhone = "Aprobă telefonul",
            Decline = "Nu e telefonul nostru",
            Declined = "Telefonul a fost refuzat.",
            DoneWithLogin = "Telefonul s-a conectat la stație și s-a autentificat.",
            DonePaired = "Telefonul s-a conectat la stație.",
            AdminCode = "Conectarea telefonului o va aproba un responsabil în Admin: cod {code}.",
            AdminCodeAlt = "QR de conectare a telefonului pentru Admin",
            NoBridge = "Puntea acestui PC nu răspunde.",
            StationOff = "Modul stație este oprit în puntea acestui PC.",
            StationError = "Stația a refuzat: {code}"
        },

        // ------------------------------------------------ Russian
        ["ru"] = new()
        {
            HandoffTitle = "Взять кассу на телефон",
            HandoffIntro = "Наведите камеру телефона на QR. Телефон станет кассой этой станции, а если на нём ещё нет входа — вход подтвердится здесь же.",
            HandoffApp = "Приложение на телефоне",
            AppPos = "Касса (DravaTra)",
            AppWaiter = "Официант (Garvora Team)",
            NewQr = "Новый QR",
            QrExpires = "QR действует ещё {sec} с",
            QrExpired = "QR истёк — покажите новый.",
            QrAppOnly = "Этот QR читает только сканер приложения: обновите мост, чтобы QR читала камера телефона.",
            WaitingPhone = "Ждём телефон…",
            PhoneAsks = "Телефон «{name}» просит подключиться",
            CompareCode = "Сверьте код с экраном телефона:",
            WithLogin = "и войти в облако (код {code})",
            Checking = "Проверяем вход телефона…",
            AskAs = "Как войдёт телефон?",
            AsDevice = "Как устройство точки",
            AsSelf = "Под моей учёткой",
            AsNone = "Не входить",
            ConfirmPhoneAndLogin = "Подтвердить телефон и вход",
            ConfirmPhone = "Подтвердить телефон",
            Decline = "Это не наш телефон",
            Declined = "Телефон отклонён.",
            DoneWithLogin = "Телефон подключён к станции и вошёл.",
            DonePaired = "Телефон подключён к станции.",
            AdminCode = "Вход телефона подтвердит руководитель в Admin: код {code}.",
            AdminCodeAlt = "QR входа телефона для Admin",
            NoBridge = "Мост этого ПК не отвечает.",
            StationOff = "Режим станции в мосте этого ПК выключен.",
            StationError = "Станция отказала: {code}"
        },

        // ------------------------------------------------ Albanian
        ["sq"] = new()
        {
            HandoffTitle = "Merre arkën në telefon",
            HandoffIntro = "Drejtojeni kamerën e telefonit te QR. Telefoni bëhet arkë e këtij stacioni; nëse nuk ka hyrë ende, hyrja miratohet këtu.",
            HandoffApp = "Aplikacioni në telefon",
            AppPos = "Arka (DravaTra)",
            AppWaiter = "Kamarieri (Garvora Team)",
            NewQr = "QR i ri",
            QrExpires = "QR vlen edhe {sec} s",
            QrExpired = "QR skadoi — shfaqni një të ri.",
            QrAppOnly = "Këtë QR e lexon vetëm skaneri i aplikacionit: përditësoni urën që ta lexojë kamera e telefonit.",
            WaitingPhone = "Po presim telefonin…",
            PhoneAsks = "Telefoni «{name}» kërkon të lidhet",
            CompareCode = "Krahasoni kodin me ekranin e telefonit:",
            WithLogin = "dhe të hyjë në cloud (kodi {code})",
            Checking = "Po kontrollojmë hyrjen e telefonit…",
            AskAs = "Si të hyjë telefoni?",
            AsDevice = "Si pajisje e lokalit",
            AsSelf = "Me llogarinë time",
            AsNone = "Mos hyjë",
            ConfirmPhoneAndLogin = "Mirato telefonin dhe hyrjen",
            ConfirmPhone = "Mirato telefonin",
            Decline = "Nuk është telefoni ynë",
            Declined = "Telefoni u refuzua.",
            DoneWithLogin = "Telefoni u lidh me stacionin dhe hyri.",
            DonePaired = "Telefoni u lidh me stacionin.",
            AdminCode = "Hyrjen e telefonit do ta miratojë drejtuesi në Admin: kodi {code}.",
            AdminCodeAlt = "QR i hyrjes së telefonit për Admin",
            NoBridge = "Ura e këtij kompjuteri nuk përgjigjet.",
            StationOff = "Modaliteti i stacionit është i fikur në urën e këtij kompjuteri.",
            StationError = "Stacioni refuzoi: {code}"
        },

        // ------------------------------------------------ Serbian
        ["sr"] = new()
        {
            HandoffTitle = "Пренеси касу на телефон",
            HandoffIntro = "Усмерите камеру телефона на QR. Телефон постаје каса ове станице, а ако још није пријављен, пријава се одобрава управо овде.",
            HandoffApp = "Апликација на телефону",
            AppPos = "Каса (DravaTra)",
            AppWaiter = "Конобар (Garvora Team)",
            NewQr = "Нови QR",
            QrExpires = "QR важи још {sec} с",
            QrExpired = "QR је истекао — прикажите нови.",
            QrAppOnly = "Овај QR чита само скенер апликације: ажурирајте мост да би га читала камера телефона.",
            WaitingPhone = "Чекамо телефон…",
            PhoneAsks = "Телефон „{name}” тражи повезивање",
            CompareCode = "Упоредите код са екраном телефона:",
            WithLogin = "и пријава у облак (код {code})",
            Checking = "Проверавамо пријаву телефона…",
            AskAs = "Како да се телефон пријави?",
            AsDevice = "Као уређај објекта",
            AsSelf = "Мојим налогом",
            AsNone = "Без пријаве",
            ConfirmPhoneAndLogin = "Одобри телефон и пријаву",
            ConfirmPhone = "Одобри телефон",
            Decline = "Ово није наш телефон",
            Declined = "Телефон је одбијен.",
            DoneWithLogin = "Телефон је повезан са станицом и пријављен.",
            DonePaired = "Телефон је повезан са станицом.",
            AdminCode = "Пријаву телефона одобриће руководилац у Admin-у: код {code}.",
            AdminCodeAlt = "QR пријаве телефона за Admin",
            NoBridge = "Мост овог рачунара не одговара.",
            StationOff = "Режим станице је искључен у мосту овог рачунара.",
            StationError = "Станица је одбила: {code}"
        },

        // ------------------------------------------------ Swedish
        ["sv"] = new()
        {
            HandoffTitle = "Ta kassan till telefonen",
            HandoffIntro = "Rikta telefonens kamera mot QR-koden. Telefonen blir en kassa för den här stationen, och om den inte är inloggad än godkänns inloggningen här.",
            HandoffApp = "App i telefonen",
            AppPos = "Kassa (DravaTra)",
            AppWaiter = "Servitör (Garvora Team)",
            NewQr = "Ny QR",
            QrExpires = "QR-koden gäller {sec} s till",
            QrExpired = "QR-koden har gått ut – visa en ny.",
            QrAppOnly = "Bara appens skanner läser den här QR-koden: uppdatera bryggan så att telefonens kamera kan läsa den.",
            WaitingPhone = "Väntar på telefonen…",
            PhoneAsks = "Telefonen ”{name}” vill ansluta",
            CompareCode = "Jämför koden med telefonens skärm:",
            WithLogin = "och logga in i molnet (kod {code})",
            Checking = "Kontrollerar telefonens inloggning…",
            AskAs = "Hur ska telefonen logga in?",
            AsDevice = "Som enhet för platsen",
            AsSelf = "Med mitt konto",
            AsNone = "Logga inte in",
            ConfirmPhoneAndLogin = "Godkänn telefon och inloggning",
            ConfirmPhone = "Godkänn telefonen",
            Decline = "Inte vår telefon",
            Declined = "Telefonen avvisades.",
            DoneWithLogin = "Telefonen är ansluten till stationen och inloggad.",
            DonePaired = "Telefonen är ansluten till stationen.",
            AdminCode = "En chef godkänner telefonens inloggning i Admin: kod {code}.",
            AdminCodeAlt = "Telefonens inloggnings-QR för Admin",
            NoBridge = "Den här datorns brygga svarar inte.",
            StationOff = "Stationsläget är avstängt i den här datorns brygga.",
            StationError = "Stationen avvisade: {code}"
        },

        // ------------------------------------------------ Thai
        ["th"] = new()
        {
            HandoffTitle = "ย้ายเครื่องคิดเงินไปที่โทรศัพท์",
            HandoffIntro = "หันกล้องโทรศัพท์ไปที่คิวอาร์โค้ด โทรศัพท์จะกลายเป็นเครื่องคิดเงินของสถานีนี้ และหากยังไม่ได้ลงชื่อเข้าใช้ ก็อนุมัติการลงชื่อเข้าใช้ได้ที่นี่",
            HandoffApp = "แอปบนโทรศัพท์",
            AppPos = "เครื่องคิดเงิน (DravaTra)",
            AppWaiter = "พนักงานเสิร์ฟ (Garvora Team)",
            NewQr = "คิวอาร์ใหม่",
            QrExpires = "คิวอาร์ใช้ได้อีก {sec} วินาที",
            QrExpired = "คิวอาร์หมดอายุ — แสดงอันใหม่",
            QrAppOnly = "คิวอาร์นี้อ่านได้เฉพาะตัวสแกนของแอป: อัปเดตบริดจ์เพื่อให้กล้องโทรศัพท์อ่านได้",
            WaitingPhone = "กำลังรอโทรศัพท์…",
            PhoneAsks = "โทรศัพท์ “{name}” ขอเชื่อมต่อ",
            CompareCode = "เทียบรหัสกับหน้าจอโทรศัพท์:",
            WithLogin = "และลงชื่อเข้าใช้คลาวด์ (รหัส {code})",
            Checking = "กำลังตรวจสอบการลงชื่อเข้าใช้ของโทรศัพท์…",
            AskAs = "โทรศัพท์จะลงชื่อเข้าใช้แบบใด?",
            AsDevice = "เป็นอุปกรณ์ของสาขา",
            AsSelf = "ด้วยบัญชีของฉัน",
            AsNone = "ไม่ลงชื่อเข้าใช้",
            ConfirmPhoneAndLogin = "อนุมัติโทรศัพท์และการลงชื่อเข้าใช้",
            ConfirmPhone = "อนุมัติโทรศัพท์",
            Decline = "ไม่ใช่โทรศัพท์ของเรา",
            Declined = "ปฏิเสธโทรศัพท์แล้ว",
            DoneWithLogin = "โทรศัพท์เชื่อมต่อกับสถานีและลงชื่อเข้าใช้แล้ว",
            DonePaired = "โทรศัพท์เชื่อมต่อกับสถานีแล้ว",
            AdminCode = "ผู้จัดการจะอนุมัติการลงชื่อเข้าใช้ของโทรศัพท์ใน Admin: รหัส {code}",
            AdminCodeAlt = "คิวอาร์ลงชื่อเข้าใช้ของโทรศัพท์สำหรับ Admin",
            NoBridge = "บริดจ์ของพีซีเครื่องนี้ไม่ตอบสนอง",
            StationOff = "โหมดสถานีปิดอยู่ในบริดจ์ของพีซีเครื่องนี้",
            StationError = "สถานีปฏิเสธ: {code}"
        },

        // ------------------------------------------------ Turkish
        ["tr"] = new()
        {
            HandoffTitle = "Kasayı telefona al",
            HandoffIntro = "Telefon kamerasını QR koda tutun. Telefon bu istasyonun kasası olur; henüz giriş yapılmamışsa giriş burada onaylanır.",
            HandoffApp = "Telefondaki uygulama",
            AppPos = "Kasa (DravaTra)",
            AppWaiter = "Garson (Garvora Team)",
            NewQr = "Yeni QR",
            QrExpires = "QR {sec} sn daha geçerli",
            QrExpired = "QR'nin süresi doldu — yenisini gösterin.",
            QrAppOnly = "Bu QR'yi yalnızca uygulama tarayıcısı okur: telefon kamerasının okuması için köprüyü güncelleyin.",
            WaitingPhone = "Telefon bekleniyor…",
            PhoneAsks = "“{name}” telefonu bağlanmak istiyor",
            CompareCode = "Kodu telefon ekranıyla karşılaştırın:",
            WithLogin = "ve buluta giriş (kod {code})",
            Checking = "Telefonun girişi kontrol ediliyor…",
            AskAs = "Telefon nasıl giriş yapsın?",
            AsDevice = "İşletme cihazı olarak",
            AsSelf = "Hesabımla",
            AsNone = "Giriş yapmasın",
            ConfirmPhoneAndLogin = "Telefonu ve girişi onayla",
            ConfirmPhone = "Telefonu onayla",
            Decline = "Bizim telefonumuz değil",
            Declined = "Telefon reddedildi.",
            DoneWithLogin = "Telefon istasyona bağlandı ve giriş yaptı.",
            DonePaired = "Telefon istasyona bağlandı.",
            AdminCode = "Telefon girişini yönetici Admin'de onaylayacak: kod {code}.",
            AdminCodeAlt = "Admin için telefon giriş QR'si",
            NoBridge = "Bu bilgisayarın köprüsü yanıt vermiyor.",
            StationOff = "Bu bilgisayarın köprüsünde istasyon modu kapalı.",
            StationError = "İstasyon reddetti: {code}"
        },

        // ------------------------------------------------ Ukrainian
        ["uk"] = new()
        {
            HandoffTitle = "Взяти касу на телефон",
            HandoffIntro = "Наведіть камеру телефона на QR. Телефон стане касою цієї станції, а якщо на ньому ще немає входу — вхід підтвердиться тут же.",
            HandoffApp = "Застосунок на телефоні",
            AppPos = "Каса (DravaTra)",
            AppWaiter = "Офіціант (Garvora Team)",
            NewQr = "Новий QR",
            QrExpires = "QR дійсний ще {sec} с",
            QrExpired = "QR сплив — покажіть новий.",
            QrAppOnly = "Цей QR читає лише сканер застосунку: оновіть міст, щоб QR читала камера телефона.",
            WaitingPhone = "Чекаємо на телефон…",
            PhoneAsks = "Телефон «{name}» просить підключитися",
            CompareCode = "Звірте код з екраном телефона:",
            WithLogin = "і увійти в хмару (код {code})",
            Checking = "Перевіряємо вхід телефона…",
            AskAs = "Як увійде телефон?",
            AsDevice = "Як пристрій точки",
            AsSelf = "Під моїм обліковим записом",
            AsNone = "Не входити",
            ConfirmPhoneAndLogin = "Підтвердити телефон і вхід",
            ConfirmPhone = "Підтвердити телефон",
            Decline = "Це не наш телефон",
            Declined = "Телефон відхилено.",
            DoneWithLogin = "Телефон підключено до станції, вхід виконано.",
            DonePaired = "Телефон підключено до станції.",
            AdminCode = "Вхід телефона підтвердить керівник в Admin: код {code}.",
            AdminCodeAlt = "QR входу телефона для Admin",
            NoBridge = "Міст цього ПК не відповідає.",
            StationOff = "Режим станції в мосту цього ПК вимкнено.",
            StationError = "Станція відмовила: {code}"
        },

        // ------------------------------------------------ Urdu
        ["ur"] = new()
        {
            HandoffTitle = "کیش رجسٹر فون پر لے جائیں",
            HandoffIntro = "فون کا کیمرہ QR کی طرف کریں۔ فون اس اسٹیشن کا کیش رجسٹر بن جائے گا؛ اگر ابھی سائن ان نہیں ہے تو سائن ان یہیں منظور ہوگا۔",
            HandoffApp = "فون پر ایپ",
            AppPos = "کیش رجسٹر (DravaTra)",
            AppWaiter = "ویٹر (Garvora Team)",
            NewQr = "نیا QR",
            QrExpires = "QR مزید {sec} سیکنڈ کارآمد ہے",
            QrExpired = "QR کی مدت ختم — نیا دکھائیں۔",
            QrAppOnly = "یہ QR صرف ایپ کا اسکینر پڑھتا ہے: برج اپ ڈیٹ کریں تاکہ فون کا کیمرہ بھی پڑھ سکے۔",
            WaitingPhone = "فون کا انتظار…",
            PhoneAsks = "فون “{name}” جڑنا چاہتا ہے",
            CompareCode = "کوڈ کو فون کی اسکرین سے ملائیں:",
            WithLogin = "اور کلاؤڈ میں سائن ان (کوڈ {code})",
            Checking = "فون کا سائن ان جانچا جا رہا ہے…",
            AskAs = "فون کس طرح سائن ان کرے؟",
            AsDevice = "مقام کے آلے کے طور پر",
            AsSelf = "میرے اکاؤنٹ سے",
            AsNone = "سائن ان نہ کرے",
            ConfirmPhoneAndLogin = "فون اور سائن ان منظور کریں",
            ConfirmPhone = "فون منظور کریں",
            Decline = "یہ ہمارا فون نہیں",
            Declined = "فون مسترد کر دیا گیا۔",
            DoneWithLogin = "فون اسٹیشن سے جڑ گیا اور سائن ان ہو گیا۔",
            DonePaired = "فون اسٹیشن سے جڑ گیا۔",
            AdminCode = "فون کا سائن ان مینیجر Admin میں منظور کرے گا: کوڈ {code}۔",
            AdminCodeAlt = "Admin کے لیے فون سائن ان QR",
            NoBridge = "اس پی سی کا برج جواب نہیں دے رہا۔",
            StationOff = "اس پی سی کے برج میں اسٹیشن موڈ بند ہے۔",
            StationError = "اسٹیشن نے انکار کیا: {code}"
        },

        // ------------------------------------------------ Uzbek
        ["uz"] = new()
        {
            HandoffTitle = "Kassani telefonga olish",
            HandoffIntro = "Telefon kamerasini QR ga qarating. Telefon ushbu stansiyaning kassasiga aylanadi; hali kirmagan bo‘lsa, kirish shu yerda tasdiqlanadi.",
            HandoffApp = "Telefondagi ilova",
            AppPos = "Kassa (DravaTra)",
            AppWaiter = "Ofitsiant (Garvora Team)",
            NewQr = "Yangi QR",
            QrExpires = "QR yana {sec} s amal qiladi",
            QrExpired = "QR muddati tugadi — yangisini ko‘rsating.",
            QrAppOnly = "Bu QR ni faqat ilova skaneri o‘qiydi: telefon kamerasi o‘qishi uchun ko‘prikni yangilang.",
            WaitingPhone = "Telefon kutilmoqda…",
            PhoneAsks = "«{name}» telefoni ulanishni so‘ramoqda",
            CompareCode = "Kodni telefon ekrani bilan solishtiring:",
            WithLogin = "va bulutga kirish (kod {code})",
            Checking = "Telefon kirishi tekshirilmoqda…",
            AskAs = "Telefon qanday kirsin?",
            AsDevice = "Nuqta qurilmasi sifatida",
            AsSelf = "Mening hisobim bilan",
            AsNone = "Kirmasin",
            ConfirmPhoneAndLogin = "Telefon va kirishni tasdiqlash",
            ConfirmPhone = "Telefonni tasdiqlash",
            Decline = "Bu bizning telefon emas",
            Declined = "Telefon rad etildi.",
            DoneWithLogin = "Telefon stansiyaga ulandi va kirdi.",
            DonePaired = "Telefon stansiyaga ulandi.",
            AdminCode = "Telefon kirishini rahbar Admin’da tasdiqlaydi: kod {code}.",
            AdminCodeAlt = "Admin uchun telefon kirish QR",
            NoBridge = "Ushbu kompyuterning ko‘prigi javob bermayapti.",
            StationOff = "Ushbu kompyuter ko‘prigida stansiya rejimi o‘chiq.",
            StationError = "Stansiya rad etdi: {code}"
        },

        // ------------------------------------------------ Vietnamese
        ["vi"] = new()
        {
            HandoffTitle = "Đưa quầy thu ngân sang điện thoại",
            HandoffIntro = "Hướng camera điện thoại vào mã QR. Điện thoại sẽ thành quầy của trạm này; nếu chưa đăng nhập, việc đăng nhập được duyệt ngay tại đây.",
            HandoffApp = "Ứng dụng trên điện thoại",
            AppPos = "Quầy thu ngân (DravaTra)",
            AppWaiter = "Phục vụ (Garvora Team)",
            NewQr = "Mã QR mới",
            QrExpires = "Mã QR còn hiệu lực {sec} giây",
            QrExpired = "Mã QR đã hết hạn — hãy hiện mã mới.",
            QrAppOnly = "Chỉ trình quét của ứng dụng đọc được mã QR này: hãy cập nhật cầu nối để camera điện thoại đọc được.",
            WaitingPhone = "Đang chờ điện thoại…",
            PhoneAsks = "Điện thoại “{name}” xin kết nối",
            CompareCode = "Đối chiếu mã với màn hình điện thoại:",
            WithLogin = "và đăng nhập đám mây (mã {code})",
            Checking = "Đang kiểm tra đăng nhập của điện thoại…",
            AskAs = "Điện thoại đăng nhập theo cách nào?",
            AsDevice = "Là thiết bị của cơ sở",
            AsSelf = "Bằng tài khoản của tôi",
            AsNone = "Không đăng nhập",
            ConfirmPhoneAndLogin = "Duyệt điện thoại và đăng nhập",
            ConfirmPhone = "Duyệt điện thoại",
            Decline = "Không phải điện thoại của chúng tôi",
            Declined = "Đã từ chối điện thoại.",
            DoneWithLogin = "Điện thoại đã kết nối với trạm và đã đăng nhập.",
            DonePaired = "Điện thoại đã kết nối với trạm.",
            AdminCode = "Quản lý sẽ duyệt đăng nhập của điện thoại trong Admin: mã {code}.",
            AdminCodeAlt = "Mã QR đăng nhập điện thoại cho Admin",
            NoBridge = "Cầu nối của máy tính này không phản hồi.",
            StationOff = "Chế độ trạm đang tắt trong cầu nối của máy tính này.",
            StationError = "Trạm từ chối: {code}"
        },

        // ------------------------------------------------ Chinese
        ["zh"] = new()
        {
            HandoffTitle = "把收银台带到手机上",
            HandoffIntro = "将手机摄像头对准二维码。手机将成为本站点的收银台；如果手机尚未登录，可在此处一并批准登录。",
            HandoffApp = "手机上的应用",
            AppPos = "收银台（DravaTra）",
            AppWaiter = "服务员（Garvora Team）",
            NewQr = "新二维码",
            QrExpires = "二维码还剩 {sec} 秒有效",
            QrExpired = "二维码已过期——请显示新的。",
            QrAppOnly = "此二维码只能由应用内扫描器读取：请更新桥接程序，以便手机摄像头也能读取。",
            WaitingPhone = "正在等待手机…",
            PhoneAsks = "手机“{name}”请求连接",
            CompareCode = "请与手机屏幕上的代码核对：",
            WithLogin = "并登录云端（代码 {code}）",
            Checking = "正在检查手机登录…",
            AskAs = "手机以什么身份登录？",
            AsDevice = "作为门店设备",
            AsSelf = "使用我的账户",
            AsNone = "不登录",
            ConfirmPhoneAndLogin = "批准手机和登录",
            ConfirmPhone = "批准手机",
            Decline = "不是我们的手机",
            Declined = "已拒绝该手机。",
            DoneWithLogin = "手机已连接到站点并已登录。",
            DonePaired = "手机已连接到站点。",
            AdminCode = "手机登录将由经理在 Admin 中批准：代码 {code}。",
            AdminCodeAlt = "供 Admin 使用的手机登录二维码",
            NoBridge = "本电脑的桥接程序没有响应。",
            StationOff = "本电脑桥接程序中的站点模式已关闭。",
            StationError = "站点拒绝：{code}"
        }
    };

    /// <summary>
    /// The texts for a station locale. The exact tag first, then the base language, then a key equal to the tag or
    /// starting with its base language regardless of case, then English.
    /// </summary>
    public static PhoneHandoffTexts ForLocale(string locale)
    {
        // Normalises the tag. A null locale becomes the empty string, so the lookups below never
        // see null, and underscores become dashes, so "pt_BR" turns into "pt-BR". Only the
        // separator changes and letter case is kept: "PT_br" becomes "PT-br", which is why a
        // case-insensitive pass follows later.
        string tag = (locale ?? "").Replace('_', '-');

        // Exact ordinal match first. With two-letter lowercase keys, this hits only for a bare
        // lowercase code such as "de". Tags like "de-AT" or "DE" fall through to the next steps.
        // The empty string from a null locale never matches, since the table has no empty key.
        if (Table.TryGetValue(tag, out PhoneHandoffTexts? exact))
        {
            // Returns the shared table instance itself; no copy is made, and the init-only
            // properties keep callers from changing it.
            return exact;
        }

        // Position of the first dash, or -1 when there is none. Everything before it counts as the
        // base language, so "sr-Latn-RS" gives the base "sr", and any later subtags are ignored.
        int dash = tag.IndexOf('-');

        // Base-language match, still ordinal: "de-AT" yields "de" and returns the German set. The
        // dash > 0 test skips a tag with no dash (-1) and one starting with a dash (0), where the
        // base would be empty. The base is compared case-sensitively here, so an uppercase base
        // only matches in the scan below.
        if (dash > 0 && Table.TryGetValue(tag[..dash], out PhoneHandoffTexts? business))
        {
            // Returns the base-language set found by the ordinal lookup, again the shared
            // instance.
            return business;
        }

        // Fallback scan over all entries, taking the first match in the dictionary's enumeration
        // order. It is a linear pass over the whole table and runs only after both direct lookups
        // have missed. Example: "FR" is not an exact key and has no dash, but it equals "fr" when
        // case is ignored, so the French set comes back from here.
        foreach ((string key, PhoneHandoffTexts value) in Table)
        {
            // Matches either the whole tag ignoring case, or a key that begins with the tag's base
            // language plus a dash, also ignoring case. The second test applies only when the tag
            // has a dash at position 1 or later, the same guard the base lookup uses. Because the
            // table keys are distinct lowercase codes, at most one key can equal the tag when case
            // is ignored.
            if (key.Equals(tag, System.StringComparison.OrdinalIgnoreCase)
                || (dash > 0 && key.StartsWith(tag[..dash] + "-", System.StringComparison.OrdinalIgnoreCase)))
            {
                // Returns the first entry that passes either test; later entries are not examined.
                return value;
            }
        }

        // Last resort: English, for null, empty or unrecognised tags. Example: "xx-YY" misses the
        // exact lookup, the base lookup "xx" and both scan tests, so it ends here. The indexer is
        // used rather than TryGetValue, so this line depends on the table keeping its "en" entry.
        return Table["en"];
    }

    /// <summary>Every language the phone flow is available in.</summary>
    public static System.Collections.Generic.IReadOnlyCollection<string> Locales => Table.Keys;

    /// <summary>The QR countdown line, with the seconds filled in.</summary>
    public string ExpiresIn(long sec) =>
        QrExpires.Replace("{sec}", sec.ToString(CultureInfo.InvariantCulture));

    /// <summary>The "phone asks to connect" line, with the phone's name filled in.</summary>
    public string Asks(string name) => PhoneAsks.Replace("{name}", name);

    /// <summary>The sign-in continuation of the final line, with the cloud code filled in.</summary>
    public string LoginLine(string code) => WithLogin.Replace("{code}", PhoneHandoffRules.FormatCode(code));

    /// <summary>The deferred-login line for Admin, with the code filled in.</summary>
    public string AdminLine(string code) => AdminCode.Replace("{code}", PhoneHandoffRules.FormatCode(code));

    /// <summary>The line for a station-side refusal, with the machine's code filled in.</summary>
    public string Error(string code) => StationError.Replace("{code}", code);
}
