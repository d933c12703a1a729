using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DravaTra.App.Design.Windows.Money;
using DravaTra.Design.Look;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>
/// Делает из оси «Вид» служебного окна вид его списка: поля, порядок и плотность.
/// </summary>
public static class PosServiceWindowLists
{
    public const string Platform = "windows";
    public const string Tables = "tables";
    public const string OnlineOrders = "onlineOrders";

    /// <summary>The окно's list id; null — without списка.</summary>
    public static string? ListOf(string window) => window switch
    {
        "hall" => PosServiceWindowLists.Tables,
        "onlineOrders" => PosServiceWindowLists.OnlineOrders,
        _ => null,
    };

    /// <summary>Вид для окна; без объявления — наследие.</summary>
    public static PosListLook? Look(PosScreenDesign? design, string listId,
        PosLookInput input, bool designMode = false)
    {
        // No design, or a list id missing from Declared, yields null, which callers treat as the
        // legacy look.
        if (design is null || !Declared.TryGetValue(listId, out var planned)) return null;
        var look = PosListViews.Of(design, listId, Platform, input, designMode, planned);
        // A look flagged Today is also reported as null, so callers take the same legacy path as
        // with no design.
        return look is null || look.Today ? null : look;
    }

    /// <summary>
    /// Показывать ли поле; без вида (наследие) показывается всё.
    /// </summary>
    public static bool Shows(PosListLook? look, string field) => look is null || look.Shows(field);

    /// <summary>Столики списком, а не схемой (вид «list»).</summary>
    public static bool TablesAsList(PosListLook? look) => look is not null && look.View == "list";

    /// <summary>
    /// Порядок полей — порядок вида. Без вида (наследие) — как сегодня.
    /// </summary>
    public static IReadOnlyList<string> FieldsOf(PosListLook? look, IReadOnlyList<string> today)
        => look is null ? today : look.FieldIds.ToList();

    /// <summary>
    /// Столики в выбранном порядке. <c>name</c> — по имени: столики без имени
    /// идут в конце в порядке объявления; иначе — как на схеме.
    /// </summary>
    public static IReadOnlyList<T> SortTables<T>(IReadOnlyList<T> rows, string sort,
        Func<T, string?> name, Func<T, (double X, double Y)> place)
    {
        // The original index is the final tie-breaker because List.Sort is unstable; without it,
        // equal keys could swap between calls.
        var keyed = rows.Select((r, i) => (Row: r, Index: i)).ToList();
        if (sort == "name")
        {
            // Named tables come first in natural order; unnamed ones follow in declaration order.
            keyed.Sort((a, b) => Keyed(name(a.Row), name(b.Row), a.Index, b.Index));
        }
        else
        {
            // "plan" и неизвестное значение — как на схеме: X, затем Y, затем порядок объявления.
            keyed.Sort((a, b) =>
            {
                var (ax, ay) = place(a.Row);
                var (bx, by) = place(b.Row);
                // X decides first, then Y: (1, 5) sorts before (2, 0).
                var dx = ax.CompareTo(bx);
                if (dx == 0) dx = ay.CompareTo(by);
                if (dx == 0) dx = a.Index.CompareTo(b.Index);
                return dx;
            });
        }
        // Always a new list; the input list is never reordered.
        var sorted = new List<T>();
        sorted.AddRange(keyed.Select(x => x.Row));
        return sorted;
    }

    /// <summary>«По времени к выдаче» и «по номеру»: без ключа — в конце; иначе — как в ленте.</summary>
    public static IReadOnlyList<T> SortOnline<T>(IReadOnlyList<T> rows, string? sort,
        Func<T, string?> scheduledFor, Func<T, int> number)
    {
        // Null or "feed" returns the input instance itself, not a copy.
        if (sort is null or "feed") return rows;
        var keyed = rows.Select((r, i) => (Row: r, Index: i)).ToList();
        switch (sort)
        {
            case "scheduled":
                // Compared as UTC instants: "10:00+04:00" (06:00Z) sorts before "07:00Z". Missing
                // or unparsable times go last.
                keyed.Sort((a, b) => KeyedNum(TimeOf(scheduledFor(a.Row)), TimeOf(scheduledFor(b.Row)), a.Index, b.Index));
                break;
            case "number":
                // Zero or negative numbers count as having no number and go last.
                keyed.Sort((a, b) => KeyedNum(Num(number(a.Row)), Num(number(b.Row)), a.Index, b.Index));
                break;
            // An unknown value keeps the feed order, unlike SortTables, where an unknown value
            // falls back to the plan order.
            default:
                return rows;
        }
        var sorted = new List<T>();
        sorted.AddRange(keyed.Select(x => x.Row));
        return sorted;
    }

    /// <summary>Плотность → отступ строки; без вида — как было (null).</summary>
    public static double? RowPad(PosListLook? look) => look?.Density switch
    {
        null => null,
        "compact" => 2,
        "comfortable" => 10,
        _ => 6,
    };

    /// <summary>n больше нуля — номер; иначе номера нет (null).</summary>
    private static long? Num(int n) => n > 0 ? n : null;

    /// <summary>
    /// Мгновение как миллисекунды эпохи (UTC) — чтобы сравнивать со смещением.
    /// Нет, битое или пустое → null: такие идут в конце в порядке таблицы.
    /// </summary>
    private static long? TimeOf(string? iso)
        => !string.IsNullOrEmpty(iso) && DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture,
               DateTimeStyles.RoundtripKind, out var t) ? t.ToUnixTimeMilliseconds() : null;

    /// <summary>
    /// Сравнение по имени: без имени — в конце, в порядке таблицы; равные — по порядку.
    /// </summary>
    private static int Keyed(string? a, string? b, int ia, int ib)
    {
        var an = !string.IsNullOrEmpty(a);
        var bn = !string.IsNullOrEmpty(b);
        // A row with a name sorts before a row without one.
        if (an != bn) return an ? -1 : 1;
        if (!an) return ia.CompareTo(ib);
        var c = PosMoneyWindowLists.NaturalCompare(a!, b!);
        return c == 0 ? ia.CompareTo(ib) : c;
    }

    private static int KeyedNum(long? a, long? b, int ia, int ib)
    {
        // A row with a value sorts before a row without one, whichever is larger.
        if (a.HasValue != b.HasValue) return a.HasValue ? -1 : 1;
        if (!a.HasValue) return ia.CompareTo(ib);
        var c = a!.Value.CompareTo(b!.Value);
        return c == 0 ? ia.CompareTo(ib) : c;
    }

    /// <summary>Имя поля на языке интерфейса; нет в словаре — null.</summary>
    public static string? FieldName(string listId, string field, string lang)
        => Pick(listId + "." + field, lang);

    /// <summary>Имя варианта (<c>tables:plan</c>).</summary>
    public static string? SortName(string listId, string sort, string lang)
        => Pick(listId + ":" + sort, lang);

    /// <summary>
    /// Only the tag's first part counts: "ru-RU" gives index 1, "ka_GE" or "ge" gives 2, and null
    /// or anything else gives English. So every entry in Own needs exactly three forms, in the
    /// order en, ru, ka.
    /// </summary>
    private static string? Pick(string key, string lang)
        => !Own.TryGetValue(key, out var forms)
            ? null
            : forms[(lang ?? "").ToLowerInvariant().Split('-', '_')[0] switch
            {
                "ru" => 1,
                "ka" or "ge" => 2,
                _ => 0,
            }];

    /// <summary>
    /// Какие списки есть и какие значения оси «Вид» у каждого.
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyCollection<string>> Declared { get; } =
        new Dictionary<string, IReadOnlyCollection<string>>(StringComparer.Ordinal)
        {
            [Tables] = new[] { "plan", "list" },
            [OnlineOrders] = new[] { "list" },
        };

    /// <summary>Имена полей и вариантов: английский, русский, грузинский.</summary>
    private static readonly Dictionary<string, string[]> Own = new(StringComparer.Ordinal)
    {
        ["tables.name"]          = new[] { "Name", "Название", "დასახელება" },
        ["tables.status"]        = new[] { "Status", "Статус", "სტატუსი" },
        ["tables.timer"]         = new[] { "Time", "Время", "დრო" },
        ["tables.reservation"]   = new[] { "Reservation", "Бронь", "ჯავშანი" },
        ["tables.total"]         = new[] { "Total", "Сумма", "ჯამი" },
        ["tables:plan"]          = new[] { "As on the plan", "Как на схеме", "როგორც სქემაზე" },
        ["tables:name"]          = new[] { "By name", "По названию", "დასახელებით" },
        ["onlineOrders.number"]  = new[] { "Number", "Номер", "ნომერი" },
        ["onlineOrders.type"]    = new[] { "Type", "Тип", "ტიპი" },
        ["onlineOrders.customer"]= new[] { "Customer", "Покупатель", "მყიდველი" },
        ["onlineOrders.status"]  = new[] { "Status", "Статус", "სტატუსი" },
        ["onlineOrders.paid"]    = new[] { "Paid", "Оплачен", "გადახდილია" },
        ["onlineOrders.handedOver"]  = new[] { "Handed over", "Выдан", "გაცემულია" },
        ["onlineOrders.scheduled"] = new[] { "Scheduled time", "Ко времени", "დროზე" },
        ["onlineOrders.total"]   = new[] { "Total", "Сумма", "ჯამი" },
        ["onlineOrders.pickupCode"]  = new[] { "Pickup code", "Код выдачи", "გაცემის კოდი" },
        ["onlineOrders:feed"]    = new[] { "As in the feed", "Как в ленте", "როგორც ლენტაში" },
        ["onlineOrders:scheduled"]= new[] { "By scheduled time", "По времени к выдаче", "გაცემის დროით" },
        ["onlineOrders:number"]  = new[] { "By number", "По номеру", "ნომრით" },
    };
}
