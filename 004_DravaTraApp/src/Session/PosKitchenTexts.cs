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
/// </para></summary>
public static class PosKitchenTexts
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
}
