/*
 * Turns a slot key and a locale code into the caption for one of three tool slots on the panel.
 * Name normalises the locale, looks it up in Table, falls back to the base language and then to
 * English, and picks one of the three captions by slot. Table holds one Words triple per lowercase
 * language code, and Locales builds a new collection of those codes on each access.
 */
using System.Collections.Generic;

namespace DravaTra.App.Design.Inspector;

/// <summary>
/// Подписи трёх мест для инструментов на панели (над суммой чека, над товарами, под
/// категориями) для всех словарей сразу, ключ — код словаря. Словарь не найден — английская строка.
/// </summary>
public static class PosDesignPadSlotWords
{
    /// <summary>
    /// Подпись места на языке словаря: сперва полный код, затем основной код языка,
    /// иначе английская строка.
    /// </summary>
    public static string Name(string slot, string locale)
    {
        // A null locale becomes an empty string. The code is lowercased because Table compares
        // keys ordinally, and all its keys are lowercase. For example, " PT-BR " becomes "pt-br".
        string l = (locale ?? "").Trim().ToLowerInvariant();
        // There are three lookups in order. First the full code is tried, then the part before the
        // first '-' or '_', then "en". For example, "pt-br" is not a key, so "pt" is used, and
        // "zh_hant" falls back to "zh". An empty or unknown code splits to itself, misses both
        // lookups and lands on English. This means the "en" entry must stay in Table, or the
        // indexer throws KeyNotFoundException.
        Words w = Table.GetValueOrDefault(l) ?? Table.GetValueOrDefault(l.Split('-', '_')[0]) ?? Table["en"];
        // Slot keys are matched case-sensitively. Any value other than the two named keys,
        // including null or a differently cased key, goes to the discard arm and gets the caption
        // above the ticket total.
        return slot switch
        {
            "aboveCatalog" => w.AboveCatalog,
            "belowCategories" => w.BelowCategories,
            _ => w.AboveTicketDock,
        };
    }

    /// <summary>
    /// The parameter order is ticket total, catalog, categories. It must match the column order of
    /// every tuple in Table.
    /// </summary>
    private sealed record Words(string AboveTicketDock, string AboveCatalog, string BelowCategories)
    {
        /// <summary>
        /// This implicit conversion lets each Table entry be written as a bare three-string tuple.
        /// Items map to constructor parameters by position, so swapping two columns in a row
        /// silently swaps those captions.
        /// </summary>
        public static implicit operator Words((string, string, string) t) => new(t.Item1, t.Item2, t.Item3);
    }

    /// <summary>
    /// Коды словарей, для которых есть подписи.
    /// </summary>
    public static IReadOnlyCollection<string> Locales => [.. Table.Keys];

    /// <summary>
    /// Keys are compared ordinally, and Name only ever looks up lowercased text. A key added with
    /// any uppercase letter could therefore never be found. A duplicate key in this initializer
    /// overwrites the earlier entry, because the indexer sets the value rather than throwing.
    /// </summary>
    private static readonly Dictionary<string, Words> Table = new(System.StringComparer.Ordinal)
    {
        ["en"] = ("Above the ticket total",      "Above the products",     "Below the categories"),
        ["ru"] = ("Над итогом чека",             "Над товарами",           "Под категориями"),
        ["es"] = ("Sobre el total de la cuenta", "Sobre los productos",    "Bajo las categorías"),
        ["pt"] = ("Acima do total da comanda",   "Acima dos produtos",     "Abaixo das categorias"),
        ["ka"] = ("ჩეკის ჯამის ზემოთ",            "საქონლის ზემოთ",          "კატეგორიების ქვემოთ"),
        ["fr"] = ("Au-dessus du total du ticket","Au-dessus des produits", "Sous les catégories"),
        ["id"] = ("Di atas total struk",         "Di atas produk",         "Di bawah kategori"),
        ["de"] = ("Über der Bonsumme",           "Über den Produkten",     "Unter den Kategorien"),
        ["vi"] = ("Trên tổng phiếu",             "Trên sản phẩm",          "Dưới danh mục"),
        ["it"] = ("Sopra il totale del conto",   "Sopra i prodotti",       "Sotto le categorie"),
        ["pl"] = ("Nad sumą rachunku",           "Nad produktami",         "Pod kategoriami"),
        ["uz"] = ("Chek jami ustida",            "Mahsulotlar ustida",     "Kategoriyalar ostida"),
        ["sq"] = ("Mbi totalin e faturës",       "Mbi produktet",          "Nën kategoritë"),
        ["ro"] = ("Deasupra totalului bonului",  "Deasupra produselor",    "Sub categorii"),
        ["nl"] = ("Boven het bontotaal",         "Boven de producten",     "Onder de categorieën"),
        ["mt"] = ("Fuq it-total tal-irċevuta",   "Fuq il-prodotti",        "Taħt il-kategoriji"),
        ["sv"] = ("Ovanför kvittots totalsumma", "Ovanför produkterna",    "Under kategorierna"),
        ["no"] = ("Over kvitteringens total",    "Over produktene",        "Under kategoriene"),
        ["da"] = ("Over bonens total",           "Over produkterne",       "Under kategorierne"),
        ["fi"] = ("Kuitin summan yläpuolella",   "Tuotteiden yläpuolella", "Luokkien alapuolella"),
        ["cs"] = ("Nad součtem účtenky",         "Nad produkty",           "Pod kategoriemi"),
        ["hu"] = ("A nyugta végösszege felett",  "A termékek felett",      "A kategóriák alatt"),
        ["hr"] = ("Iznad ukupnog iznosa računa", "Iznad proizvoda",        "Ispod kategorija"),
        ["lt"] = ("Virš čekio sumos",            "Virš produktų",          "Po kategorijomis"),
        ["ms"] = ("Di atas jumlah resit",        "Di atas produk",         "Di bawah kategori"),
        ["uk"] = ("Над підсумком чека",          "Над товарами",           "Під категоріями"),
        ["kk"] = ("Чек қорытындысының үстінде",  "Тауарлардың үстінде",    "Санаттардың астында"),
        ["sr"] = ("Изнад укупног износа рачуна", "Изнад производа",        "Испод категорија"),
        ["mk"] = ("Над вкупната сума",           "Над производите",        "Под категориите"),
        ["bg"] = ("Над общата сума на бележката","Над продуктите",         "Под категориите"),
        ["zh"] = ("小票总额上方",                 "商品上方",                "分类下方"),
        ["hi"] = ("रसीद के कुल के ऊपर",            "उत्पादों के ऊपर",          "श्रेणियों के नीचे"),
        ["ar"] = ("فوق إجمالي الإيصال",            "فوق المنتجات",             "أسفل الفئات"),
        ["bn"] = ("রসিদের মোটের উপরে",              "পণ্যের উপরে",              "বিভাগের নিচে"),
        ["ur"] = ("رسید کے کل کے اوپر",            "مصنوعات کے اوپر",          "زمرہ جات کے نیچے"),
        ["ja"] = ("伝票合計の上",                   "商品一覧の上",              "カテゴリーの下"),
        ["ko"] = ("영수증 합계 위",                "상품 위",                  "카테고리 아래"),
        ["fa"] = ("بالای جمع رسید",                "بالای محصولات",            "زیر دسته\u200cها"),
        ["he"] = ("מעל סך הקבלה",                  "מעל המוצרים",              "מתחת לקטגוריות"),
        ["el"] = ("Πάνω από το σύνολο της απόδειξης", "Πάνω από τα προϊόντα",  "Κάτω από τις κατηγορίες"),
        ["th"] = ("เหนือยอดรวมใบเสร็จ",             "เหนือสินค้า",               "ใต้หมวดหมู่"),
        ["tr"] = ("Fiş toplamının üstünde",        "Ürünlerin üstünde",        "Kategorilerin altında"),
        ["az"] = ("Çekin yekun məbləğinin üstündə","Məhsulların üstündə",       "Kateqoriyaların altında"),
        ["hy"] = ("Կտրոնի ընդհանուր գումարի վերևում", "Ապրանքների վերևում",       "Կատեգորիաների ներքևում"),
        ["ab"] = ("Над итогом чека",               "Над товарами",             "Под категориями"),
    };
}
