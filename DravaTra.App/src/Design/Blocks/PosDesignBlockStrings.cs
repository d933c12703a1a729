/*
 * Holds the localized labels for the Design tab's own blocks: one immutable record of phrases per
 * language, with helper methods that turn the raw keys stored in a design into display text.
 * Callers get an instance from For, which picks one of three shared static instances from the
 * locale's language part. They then either read a property directly or pass a key such as a view
 * tail, size, geometry key and value, field id, sort or block id. Every helper falls back instead
 * of failing on an unknown key: to a default label, to the key itself, or to null for BlockName.
 * Because the constructor is positional and every parameter is a string, each static instance must
 * list its phrases in exactly the parameter order.
 */
namespace DravaTra.App.Design.Blocks;

/// <summary>
/// Every phrase the Design tab speaks for its own blocks: the cards, the fields,
/// the popups, their toasts.
///
/// <para>Three languages here, looked up by <see cref="For"/>; any locale that is
/// neither Russian nor Georgian gets English.</para>
/// </summary>
public sealed record PosDesignBlockStrings(
    string ActCatalog,
    string ActList,
    string ActScreen,
    string ViewTiles,
    string ViewList,
    string ViewColumns,
    string Columns,
    string Auto,
    string TileSize,
    string SizeSm,
    string SizeMd,
    string SizeLg,
    string Photo,
    string Price,
    string NameLines,
    string Side,
    string SideLeft,
    string SideRight,
    string Width,
    string WidthNarrow,
    string WidthNormal,
    string WidthWide,
    string Layout,
    string LayoutAuto,
    string LayoutSplit,
    string LayoutBottom,
    string LayoutDrawer,
    string Scale,
    string ScaleSm,
    string ScaleMd,
    string ScaleLg,
    string AutoSplit,
    string AutoBottom,
    string DeviceOwn,
    string Sort,
    string SortAdded,
    string FieldName,
    string FieldQty,
    string FieldPrice,
    string FieldModifiers,
    string FieldNote,
    string FieldGuest,
    string FieldCourse,
    string FieldAllergy,
    string FieldRemove,
    string Preview,
    string ToastCatalog,
    string ToastScreen,
    string ToastList,
    string Catalog,
    string Unsaved,
    string FieldOrder)
{
    /// <summary>
    /// Never returns null; every locale, including null, empty or unrecognized ones, resolves to
    /// one of the three shared instances.
    /// </summary>
    public static PosDesignBlockStrings For(string locale)
    {
        // Keeps only the language part, so "ru-RU" and "ka_GE" become "ru" and "ka", and "EN"
        // becomes "en". A null locale becomes "", and splitting "" still yields one empty element,
        // so indexing [0] is always in range and the result falls through to English.
        var l = (locale ?? "").ToLowerInvariant().Split(new[] { '-', '_' })[0];
        // Both "ka" and "ge" select Georgian; anything else, including "en" and "", gets English.
        // The match is on the lowercased prefix only, so "ru" and "RU_ru" pick the same instance.
        return l switch { "ru" => Ru, "ka" or "ge" => Ka, _ => En };
    }

    // — view words ——————————————————————————————————————

    public string ViewName(string tail) => tail switch
    {
        "tiles" => ViewTiles,
        "list"  => ViewList,
        _       => ViewColumns,
    };

    /// <summary>
    /// Only "sm" and "lg" are checked; "md" and any other value, including an empty string, get the
    /// normal size label. ViewName above works the same way, sending every tail other than "tiles"
    /// and "list" to the columns label.
    /// </summary>
    public string SizeName(string s) => s switch { "sm" => SizeSm, "lg" => SizeLg, _ => SizeMd };

    // — geometry ————————————————————————————————————————

    /// <summary>The label of a geometry control; any key that is not side, width or
    /// layout is the scale.</summary>
    public string GeoKey(string key) => key switch
    {
        "ticketSide"  => Side,
        "ticketWidth" => Width,
        "layoutMode"  => Layout,
        _             => Scale,
    };

    /// <summary>What a geometry choice is called, for the given key; unknown values
    /// fall back to the middle or automatic choice.</summary>
    public string GeoValue(string key, string v) => key switch
    {
        "ticketSide"  => v == "right" ? SideRight : SideLeft,
        "ticketWidth" => v switch { "narrow" => WidthNarrow, "wide" => WidthWide, _ => WidthNormal },
        "layoutMode"  => v switch
        {
            "split"  => LayoutSplit,
            "bottom" => LayoutBottom,
            "drawer" => LayoutDrawer,
            _        => LayoutAuto,
        },
        _ => v switch { "sm" => ScaleSm, "lg" => ScaleLg, _ => ScaleMd },
    };

    /// <summary>The auto-flip rule's reason, keyed by the layout it chose.</summary>
    public string AutoWhy(string mode) => mode == "bottom" ? AutoBottom : AutoSplit;

    // — fields ——————————————————————————————————————————

    /// <summary>A field's name, looked up in the record by its id. Unknown id → itself.</summary>
    public string FieldNameOf(string id) => id switch
    {
        "name"       => FieldName,
        "qty"        => FieldQty,
        "price"      => FieldPrice,
        "modifiers"  => FieldModifiers,
        "note"       => FieldNote,
        "guest"      => FieldGuest,
        "course"     => FieldCourse,
        "allergy"    => FieldAllergy,
        "remove"     => FieldRemove,
        _            => id,
    };

    /// <summary>A block's caption. <c>null</c> = unknown block.</summary>
    public string? BlockName(string id) => id == "catalogGrid" ? Catalog : null;

    /// <summary>"As added", or the sort's own word.</summary>
    public string SortName(string s) => s == "added" ? SortAdded : s;

    /// <summary>
    /// English phrases, passed positionally in declaration order. The compiler cannot catch a
    /// swapped pair because every parameter is a string. For example, moving the "Left" argument
    /// down one place would show it as SideRight and shift every later label. ViewColumns and
    /// Columns are separate slots that happen to hold the same word here.
    /// </summary>
    public static PosDesignBlockStrings En { get; } = new(
        "Catalog view…",
        "List view…",
        "Screen…",
        "Tiles",
        "List",
        "Columns",
        "Columns",
        "Auto",
        "Tile size",
        "Small",
        "Normal",
        "Large",
        "Photo",
        "Price",
        "Lines in the name",
        "Receipt side",
        "Left",
        "Right",
        "Receipt width",
        "Narrow",
        "Normal",
        "Wide",
        "Layout",
        "Auto",
        "Side by side",
        "Under the menu",
        "Bottom panel",
        "Scale",
        "Smaller",
        "Normal",
        "Larger",
        "the receipt and two tiles don’t fit side by side in this window",
        "the window is too low for the receipt under the menu",
        "This register has its own choice in the device menu — it applies here",
        "Sort",
        "In the order added",
        "Name",
        "Quantity",
        "Price",
        "Modifiers",
        "Comment",
        "Guest",
        "Course",
        "Allergens",
        "Remove button",
        "Sample rows",
        "Catalog view",
        "Screen",
        "Ticket lines",
        "Catalog",
        "Not saved yet",
        "Field order");

    /// <summary>
    /// Russian phrases, in the same positional order as the English list. A new constructor
    /// parameter needs an argument at the matching position here, in the English list and in the
    /// Georgian list, or this initializer no longer compiles.
    /// </summary>
    public static PosDesignBlockStrings Ru { get; } = new(
        "Вид каталога…",
        "Вид списка…",
        "Экран…",
        "Плитки",
        "Список",
        "Столбцы",
        "Столбцы",
        "Авто",
        "Размер плитки",
        "Мелкие",
        "Обычные",
        "Крупные",
        "Фото",
        "Цена",
        "Строк в названии",
        "Сторона чека",
        "Слева",
        "Справа",
        "Ширина чека",
        "Узкий",
        "Обычный",
        "Широкий",
        "Раскладка",
        "Авто",
        "Рядом",
        "Под меню",
        "Нижняя панель",
        "Масштаб",
        "Мельче",
        "Обычно",
        "Крупнее",
        "чек и две плитки не помещаются рядом в этом окне",
        "окно слишком низкое для чека под меню",
        "На этой кассе выбрано своё в меню устройства — действует оно",
        "Сортировка",
        "По порядку добавления",
        "Название",
        "Количество",
        "Цена",
        "Модификаторы",
        "Комментарий",
        "Гость",
        "Курс",
        "Аллергены",
        "Кнопка «Удалить»",
        "Образец строк",
        "Вид каталога",
        "Экран",
        "Строки чека",
        "Каталог",
        "Ещё не сохранено",
        "Порядок полей");

    /// <summary>
    /// Georgian phrases, reached through For with either "ka" or "ge". The order must match the
    /// parameter list, as in the other two instances. Only ScaleSm and ScaleLg here are multi-word
    /// phrases rather than single words, which matters if a control sizes itself to its label.
    /// </summary>
    public static PosDesignBlockStrings Ka { get; } = new(
        "კატალოგის ხედი…",
        "სიის ხედი…",
        "ეკრანი…",
        "ფილები",
        "სია",
        "სვეტები",
        "სვეტები",
        "ავტო",
        "ფილის ზომა",
        "პატარა",
        "ჩვეულებრივი",
        "დიდი",
        "ფოტო",
        "ფასი",
        "სტრიქონები სახელში",
        "ჩეკის მხარე",
        "მარცხნივ",
        "მარჯვნივ",
        "ჩეკის სიგანე",
        "ვიწრო",
        "ჩვეულებრივი",
        "ფართო",
        "განლაგება",
        "ავტო",
        "გვერდიგვერდ",
        "მენიუს ქვემოთ",
        "ქვედა პანელი",
        "მასშტაბი",
        "უფრო პატარა",
        "ჩვეულებრივი",
        "უფრო დიდი",
        "ჩეკი და ორი ფილა ამ ფანჯარაში გვერდიგვერდ არ ეტევა",
        "ფანჯარა ძალიან დაბალია ჩეკისთვის მენიუს ქვემოთ",
        "ამ სალაროზე მოწყობილობის მენიუში საკუთარი არჩევანია — ის მოქმედებს",
        "დალაგება",
        "დამატების მიხედვით",
        "სახელი",
        "რაოდენობა",
        "ფასი",
        "მოდიფიკატორები",
        "კომენტარი",
        "სტუმარი",
        "კურსი",
        "ალერგენები",
        "წაშლის ღილაკი",
        "სტრიქონების ნიმუში",
        "კატალოგის ხედი",
        "ეკრანი",
        "ჩეკის სტრიქონები",
        "კატალოგი",
        "ჯერ არ არის შენახული",
        "ველების თანმიმდევრობა");
}
