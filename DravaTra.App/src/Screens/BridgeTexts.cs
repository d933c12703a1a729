/*
 * Holds the bridge settings' unpair confirmation (title and body) and the invalid-port message for
 * each language, and picks one set from a locale string. For reduces the given tag to its
 * lowercase primary subtag, treats "ge" as "ka", and looks it up in a static table. When the code
 * has no entry, it returns the English set.
 */
namespace DravaTra.App.Screens;

/// <summary>The unpair prompt and the port error of the bridge settings, translated with
/// the rest of the register's interface.</summary>
internal sealed record BridgeTexts(string UnpairTitle, string UnpairBody, string PortInvalid)
{
    /// <summary>
    /// Keys are lowercase primary subtags with no region part, because For lowercases its input and
    /// cuts the region off before the lookup. A key added here with capitals or a region would
    /// never match. English has no entry; it lives in En as the fallback.
    /// </summary>
    private static readonly Dictionary<string, BridgeTexts> Locales = new()
    {
        ["ru"] = new("Отвязать мост?",
            "Касса перестанет работать с оборудованием этого моста. Чтобы привязать снова, понадобятся его адрес и новый PIN с того компьютера.",
            "Порт — число от 1 до 65535"),
        ["ka"] = new("გავაუქმოთ ხიდთან კავშირი?",
            "სალარო ამ ხიდის მოწყობილობებთან აღარ იმუშავებს. ხელახლა დასაკავშირებლად საჭირო იქნება მისი მისამართი და ახალი PIN იმ კომპიუტერიდან.",
            "პორტი — რიცხვი 1-დან 65535-მდე"),
        ["tr"] = new("Köprü bağlantısı kaldırılsın mı?",
            "Kasa bu köprünün cihazlarıyla çalışmayı bırakır. Yeniden bağlamak için adresi ve o bilgisayardan yeni bir PIN gerekir.",
            "Port 1 ile 65535 arasında bir sayı olmalı"),
        ["es"] = new("¿Desvincular el puente?",
            "La caja dejará de trabajar con los equipos de este puente. Para vincularlo de nuevo harán falta su dirección y un PIN nuevo de ese ordenador.",
            "El puerto es un número del 1 al 65535"),
        ["pt"] = new("Desvincular a ponte?",
            "O caixa deixará de trabalhar com os equipamentos desta ponte. Para vincular de novo serão necessários o endereço e um novo PIN desse computador.",
            "A porta é um número de 1 a 65535"),
        ["de"] = new("Bridge trennen?",
            "Die Kasse arbeitet dann nicht mehr mit den Geräten dieser Bridge. Zum erneuten Koppeln werden ihre Adresse und eine neue PIN von jenem Computer benötigt.",
            "Port: eine Zahl von 1 bis 65535"),
        ["fr"] = new("Dissocier le pont ?",
            "La caisse ne travaillera plus avec les équipements de ce pont. Pour l’associer de nouveau, il faudra son adresse et un nouveau PIN affiché sur cet ordinateur.",
            "Le port est un nombre de 1 à 65535"),
        ["it"] = new("Scollegare il bridge?",
            "La cassa smetterà di lavorare con i dispositivi di questo bridge. Per ricollegarlo serviranno il suo indirizzo e un nuovo PIN da quel computer.",
            "La porta è un numero da 1 a 65535"),
        ["pl"] = new("Odłączyć most?",
            "Kasa przestanie pracować z urządzeniami tego mostu. Aby połączyć ponownie, potrzebne będą jego adres i nowy PIN z tamtego komputera.",
            "Port to liczba od 1 do 65535"),
        ["uk"] = new("Відв’язати міст?",
            "Каса перестане працювати з обладнанням цього моста. Щоб прив’язати знову, знадобляться його адреса та новий PIN з того комп’ютера.",
            "Порт — число від 1 до 65535"),
        ["hy"] = new("Անջատե՞լ կամուրջը",
            "Դրամարկղն այլևս չի աշխատի այս կամրջի սարքերի հետ։ Նորից կապելու համար պետք կլինեն դրա հասցեն և նոր PIN այն համակարգչից։",
            "Պորտը 1-ից 65535 թիվ է"),
        ["az"] = new("Körpü ilə əlaqə ləğv edilsin?",
            "Kassa bu körpünün avadanlığı ilə işləməyəcək. Yenidən qoşmaq üçün onun ünvanı və həmin kompüterdən yeni PIN lazım olacaq.",
            "Port 1-dən 65535-ə qədər ədəddir"),
        ["kk"] = new("Көпірді ажырату керек пе?",
            "Касса осы көпірдің жабдығымен жұмыс істемейді. Қайта байланыстыру үшін оның мекенжайы мен сол компьютерден жаңа PIN қажет болады.",
            "Порт — 1-ден 65535-ке дейінгі сан"),
        ["zh"] = new("取消与网桥的配对？",
            "收银机将不再使用该网桥的设备。重新配对需要它的地址和那台电脑上显示的新 PIN。",
            "端口为 1 到 65535 之间的数字"),
        ["ar"] = new("إلغاء ربط الجسر؟",
            "لن يعمل الكاشير مع أجهزة هذا الجسر. لإعادة الربط ستحتاج إلى عنوانه ورمز PIN جديد من ذلك الحاسوب.",
            "المنفذ رقم من 1 إلى 65535"),
    };

    /// <summary>
    /// Returned for null, empty or any code missing from Locales. For example, "en-GB" reduces to
    /// "en", which has no key, so it ends up here.
    /// </summary>
    private static readonly BridgeTexts En = new("Unpair the bridge?",
        "The register will stop working with this bridge’s hardware. To pair again you will need its address and a new PIN from that computer.",
        "Port must be a number from 1 to 65535");

    /// <summary>For the locale in effect, falling back to English for an unsupported
    /// locale.</summary>
    public static BridgeTexts For(string? lang)
    {
        // A null locale becomes the empty string, which matches no key and so yields English. The
        // invariant lowercasing keeps the result the same whatever the current culture's casing
        // rules are.
        var code = (lang ?? "").ToLowerInvariant();
        // Both separators are accepted, so "pt-BR" and "pt_BR" reduce alike.
        int cut = code.IndexOfAny(['-', '_']);
        // Keeps only the text before the first separator, e.g. "ru-RU" becomes "ru". A tag that
        // starts with a separator reduces to the empty string and falls back to English.
        if (cut >= 0) code = code[..cut];
        // Lets a "ge" tag reach the "ka" entry, since the table has no "ge" key.
        if (code == "ge") code = "ka";
        // TryGetValue avoids a KeyNotFoundException for unsupported codes and returns the shared
        // record instance from the table.
        return Locales.TryGetValue(code, out var texts) ? texts : En;
    }
}
