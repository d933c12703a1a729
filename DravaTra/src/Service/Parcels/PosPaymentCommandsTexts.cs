/*
 * Holds the English and Russian wording for charging a ticket to a hotel room, using a guest's
 * meal package, checking out an appointment and opening parcel handover, as two shared immutable
 * tables chosen by ForLocale. Unlike the other text tables, this record has no Fill, so its brace
 * placeholders ({amount}, {room}, {name}, {left}, {limit}, {meal}) are not filled here. Ru sets
 * each of the properties, so no Russian screen falls back to English.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.Parcels;

/// <summary>Wording of the service payment commands: charge to a room (with meal packages), appointment checkout, parcel handover.</summary>
public sealed record PosPaymentCommandsTexts
{
    public string RoomCharge { get; init; } = "Charge to room";
    public string RoomEmpty { get; init; } = "No open room accounts";
    /// <summary>
    /// There are separate refusals for a room that takes no charges at all (RoomNoPost) and for an
    /// amount beyond its limit (RoomOverLimit). RoomLimitLeft gives how much the room can still
    /// take.
    /// </summary>
    public string RoomBlockedHint { get; init; } = "Some rooms cannot take charges now";
    public string RoomNoPost { get; init; } = "Charges to this room are closed";
    public string RoomOverLimit { get; init; } = "Over the room's charge limit";

    /// <summary>{amount} is what the room can still take.</summary>
    public string RoomLimitLeft { get; init; } = "Up to {amount} more";
    public string RoomBalance { get; init; } = "Balance";

    /// <summary>{amount} is the charge, {room} the room.</summary>
    public string RoomConfirm { get; init; } = "Charge {amount} to {room}?";

    /// <summary>{name} is the account holder.</summary>
    public string RoomAccount { get; init; } = "Account: {name}";
    public string RoomConfirmHint { get; init; } = "The amount goes on the guest's bill and is paid at check-out.";
    public string RoomConfirmButton { get; init; } = "Charge to room";
    public string MealUse { get; init; } = "Use the meal package";
    public string MealNoLines { get; init; } = "No item of the ticket is part of the meal package";
    /// <summary>
    /// In MealLeft, {left} and {limit} are cover counts of one MealSlot: with {left}=2 and
    /// {limit}=3 it reads "2 of 3 left". A slot whose Limit is 0 has no limit.
    /// </summary>
    public string MealCovers { get; init; } = "Covers";

    /// <summary>{left} covers are left of {limit}.</summary>
    public string MealLeft { get; init; } = "{left} of {limit} left";
    public string MealLines { get; init; } = "Items of the package";

    /// <summary>{amount} is what the package does not cover.</summary>
    public string MealRest { get; init; } = "{amount} goes to the room";
    /// <summary>
    /// These complete MealRest: MealNoRest is for when the package leaves nothing for the room, and
    /// MealRestBlocked is for when the remainder cannot be charged to that room.
    /// </summary>
    public string MealNoRest { get; init; } = "The package covers everything";
    public string MealRestBlocked { get; init; } = "The rest cannot be charged to this room";
    public string MealConfirmButton { get; init; } = "Use the package";

    /// <summary>{meal} is the meal's name.</summary>
    public string MealReason { get; init; } = "Meal package: {meal}";
    public string AppointmentCheckout { get; init; } = "Appointment checkout";
    public string RoomSearch { get; init; } = "Find a room or a guest";
    public string VisitTitle { get; init; } = "Today's appointments";
    public string VisitSearch { get; init; } = "Find a client or a service";
    public string VisitEmpty { get; init; } = "No appointments today";
    public string VisitDone { get; init; } = "done";
    public string VisitError { get; init; } = "Could not load the appointments";
    /// <summary>
    /// Fits locations that PosParcelHandover.IsPickupPoint accepts, where business types such as
    /// "pickup_point" or "Parcel-Locker" match once dashes and underscores are removed, ignoring
    /// case. PosParcelHandover.HandoverUrl gives its admin page.
    /// </summary>
    public string ParcelHandover { get; init; } = "Parcel handover";
    public string Loading { get; init; } = "Loading…";
    public string Retry { get; init; } = "Try again";
    public string Back { get; init; } = "Back";

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosPaymentCommandsTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosPaymentCommandsTexts En = new();

    /// <summary>
    /// Placeholder keys stay in English ({amount}, {left}, {limit}, {meal}) so that the same
    /// replacement works for both tables.
    /// </summary>
    private static readonly PosPaymentCommandsTexts Ru = new()
    {
        RoomCharge = "Счёт номера", RoomEmpty = "Открытых счетов номеров нет", RoomBlockedHint = "Некоторые номера сейчас не принимают начисления",
        RoomNoPost = "Начисления на этот номер закрыты", RoomOverLimit = "Больше лимита начислений номера",
        RoomLimitLeft = "Ещё до {amount}", RoomBalance = "Баланс", RoomConfirm = "Начислить {amount} на {room}?",
        RoomAccount = "Счёт: {name}", RoomConfirmHint = "Сумма попадёт в счёт гостя и оплачивается при выезде.",
        RoomConfirmButton = "Начислить на номер", MealUse = "Списать по пакету питания",
        MealNoLines = "В чеке нет позиций из пакета питания", MealCovers = "Персон", MealLeft = "Осталось {left} из {limit}",
        MealLines = "Позиции пакета", MealRest = "{amount} уйдёт на номер", MealNoRest = "Пакет покрывает всё",
        MealRestBlocked = "Остаток нельзя начислить на этот номер", MealConfirmButton = "Списать по пакету",
        MealReason = "Пакет питания: {meal}", AppointmentCheckout = "Расчёт визита", RoomSearch = "Найти номер или гостя",
        VisitTitle = "Визиты на сегодня",
        VisitSearch = "Найти клиента или услугу", VisitEmpty = "На сегодня визитов нет", VisitDone = "завершён",
        VisitError = "Не удалось загрузить визиты", ParcelHandover = "Выдача посылок", Loading = "Загрузка…",
        Retry = "Повторить", Back = "Назад",
    };
}
