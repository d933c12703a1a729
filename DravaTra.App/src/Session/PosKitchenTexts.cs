namespace DravaTra.App.Session;

using Garvora.Orders.KitchenPaper;
using DravaTra.App.Strings;

/// <summary>
/// Подписи кухонного талона на бумаге — одни и те же два пути печати: купольный
/// <c>PosSessionReceiptInput.GarvoraOrderKitchenText</c> и плагиновый
/// <c>PosAppSession.PluginKitchenAsync</c>. Одни и те же строки-просьбы видит и кухня, и
/// подтверждение «выдано N», и пометка «разные позиции»: надо ровно, что просьба ушла M из N
/// — иначе официант носит за сумму фронта (PLAN.md §3.5.4).
/// <para>
/// <c>{n}</c> допечатывает <see cref="KitchenPaperRenderer"/> (<c>n</c> — общее число позиций
/// в подмножестве) — здесь плейсхолдер, не контракт: шаблон
/// <c>PosAppStrings.KitchenPaperTicketItemsTotal</c> модуль не знает, единая точка
/// литерала не чинит рассинхрон, за который нет тестов.
/// </para>
/// <para>Экземпляр (<see cref="ForLocale"/>) — подписи кухонных кнопок экрана заказа и диалога набора.</para></summary>
public sealed class PosKitchenTexts
{
    /// <summary>
    /// Builds a fresh label set on every call, so a language switch shows up on the next ticket.
    /// ItemsTotal is formatted with the literal text "{n}" in place of a count: for "Items: {0}" it
    /// stores "Items: {n}", and the count goes in only at render time. A template that ignores its
    /// argument leaves no placeholder, and the total prints without a number.
    /// </summary>
    public static KitchenTicketLabels Labels() =>
        new()
        {
            Ticket = PosAppStrings.KitchenPaperTicketTitle,
            Addition = PosAppStrings.KitchenPaperTicketAddition,
            Void = PosAppStrings.KitchenPaperTicketVoid,
            Table = PosAppStrings.KitchenPaperTicketTable,
            Waiter = PosAppStrings.KitchenPaperTicketWaiter,
            Guest = PosAppStrings.KitchenPaperTicketGuest,
            Course = PosAppStrings.KitchenPaperTicketCourse,
            Allergens = PosAppStrings.KitchenPaperTicketAllergens,
            Diet = PosAppStrings.KitchenPaperTicketDiet,
            OrderNote = PosAppStrings.KitchenPaperTicketOrderNote,
            ItemsTotal = PosAppStrings.KitchenPaperTicketItemsTotal("{n}"),
            Kitchen = PosAppStrings.KitchenPaperTicketKitchen,
            AlsoInOrder = PosAppStrings.KitchenPaperTicketAlsoInOrder,
            Reprint = PosAppStrings.KitchenPaperTicketReprint,
            Prep = PosAppStrings.KitchenPaperTicketPrep,
            GuestAllergy = PosAppStrings.KitchenPaperTicketGuestAllergy,
            AllergyContains = PosAppStrings.KitchenPaperTicketAllergyContains,
        };

    // English defaults; the Ru and Ka tables override them through init.
    public string Rush { get; init; } = "Rush";
    public string Reprint { get; init; } = "Repeat to kitchen";
    public string ReprintNone { get; init; } = "Nothing from this order has gone to the kitchen yet";
    public string ReprintDone { get; init; } = "The ticket went to the kitchen again";
    public string ReprintFailed { get; init; } = "Could not repeat the ticket to the kitchen";
    public string NoChangesToPrint { get; init; } = "Nothing new to send to the kitchen";
    public string Combo { get; init; } = "Set up combo";
    public string ComboNoLine { get; init; } = "Select a combo line in the order";
    public string ComboSent { get; init; } = "This combo has gone to the kitchen and can no longer be changed";
    public string ComboTitle { get; init; } = "Choice";
    public string ComboRequired { get; init; } = "required";
    public string ComboOptional { get; init; } = "optional";
    public string ComboNone { get; init; } = "None";
    public string ComboSlotEmpty { get; init; } = "Nothing can be chosen here now";
    public string ComboMissing { get; init; } = "Choose an item here";
    public string ComboAdd { get; init; } = "Add";
    public string ComboSave { get; init; } = "Save";
    public string Cancel { get; init; } = "Cancel";
    public string BlockMissing { get; init; } = "Not on the menu";
    public string BlockUnavailable { get; init; } = "On the stop list";
    public string BlockRuAlcohol { get; init; } = "Alcohol cannot be sold now";
    public string BlockRuMarking { get; init; } = "Needs a marking code scan";

    private static readonly PosKitchenTexts En = new();

    private static readonly PosKitchenTexts Ru = new()
    {
        Rush = "Срочно", Reprint = "Повторить на кухню",
        ReprintNone = "Из этого заказа на кухню ещё ничего не ушло",
        ReprintDone = "Талон снова ушёл на кухню", ReprintFailed = "Не удалось повторить талон на кухню",
        NoChangesToPrint = "Нового для кухни нет",
        Combo = "Настроить набор", ComboNoLine = "Выберите в заказе строку набора",
        ComboSent = "Набор уже ушёл на кухню, менять его нельзя",
        ComboTitle = "Выбор", ComboRequired = "обязательно", ComboOptional = "по желанию", ComboNone = "Без",
        ComboSlotEmpty = "Здесь сейчас нечего выбрать", ComboMissing = "Выберите здесь позицию",
        ComboAdd = "Добавить", ComboSave = "Сохранить", Cancel = "Отмена",
        BlockMissing = "Нет в меню", BlockUnavailable = "В стоп-листе",
        BlockRuAlcohol = "Алкоголь сейчас продавать нельзя", BlockRuMarking = "Нужен скан кода маркировки",
    };

    private static readonly PosKitchenTexts Ka = new()
    {
        Rush = "სასწრაფო", Reprint = "სამზარეულოში გამეორება",
        ReprintNone = "ამ შეკვეთიდან სამზარეულოში ჯერ არაფერი გაგზავნილა",
        ReprintDone = "ტალონი ხელახლა გაიგზავნა სამზარეულოში", ReprintFailed = "ტალონის სამზარეულოში გამეორება ვერ მოხერხდა",
        NoChangesToPrint = "სამზარეულოსთვის ახალი არაფერია",
        Combo = "ნაკრების მორგება", ComboNoLine = "აირჩიეთ შეკვეთაში ნაკრების სტრიქონი",
        ComboSent = "ნაკრები უკვე გაიგზავნა სამზარეულოში და მისი შეცვლა აღარ შეიძლება",
        ComboTitle = "არჩევანი", ComboRequired = "სავალდებულო", ComboOptional = "სურვილისამებრ", ComboNone = "გარეშე",
        ComboSlotEmpty = "აქ ახლა ასარჩევი არაფერია", ComboMissing = "აირჩიეთ აქ პოზიცია",
        ComboAdd = "დამატება", ComboSave = "შენახვა", Cancel = "გაუქმება",
        BlockMissing = "მენიუში არ არის", BlockUnavailable = "სტოპ-სიაშია",
        BlockRuAlcohol = "ალკოჰოლის გაყიდვა ახლა არ შეიძლება", BlockRuMarking = "საჭიროა მარკირების კოდის სკანირება",
    };

    /// <summary>The bundle for a UI locale ("ru-RU", "ka_GE", "en"); any other language gets English.</summary>
    public static PosKitchenTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => En,
        };
}
