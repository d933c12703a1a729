/*
 * Holds what a room-charge payment screen needs: fixed values, plus callbacks that supply folios,
 * loading and error state, room names and confirmation. Init-only properties add optional meal and
 * settlement hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaTra.Hotel;
using DravaTra.Service.Parcels;

namespace DravaTra.App.Screens;

public sealed record RoomChargeViewData(
    PosPaymentCommandsTexts Texts,
    double Amount,
    Func<double, string> Money,
    Func<IReadOnlyList<PosFolio>> Folios,
    Func<bool> Loading,
    Func<string> Error,
    Action Retry,
    Func<string, string> RoomName,
    Func<PosFolio, Task<bool>> Confirm)
{
    /// <summary>
    /// The default returns null, so callers without meal packages can leave it unset.
    /// </summary>
    public Func<MealPackages?> Meals { get; init; } = () => null;

    public IReadOnlyList<MealLine> MealLines { get; init; } = Array.Empty<MealLine>();

    public MealStamp OwnStamp { get; init; }

    public string OwnFolioId { get; init; }

    public double TicketGuests { get; init; } = 1;

    /// <summary>
    /// A delegate, so each call reads the current local hour.
    /// </summary>
    public Func<int> Hour { get; init; } = () => DateTime.Now.Hour;

    public Func<PosFolio, MealChoice, double, Task<bool>>? ConfirmMeal { get; init; }

    public Func<PosFolio, double, System.Windows.UIElement>? Slip { get; init; }

    public Func<PosFolio, (string Label, bool Payment)?>? SettleOf { get; init; }

    public Action<PosFolio>? Settle { get; init; }
}
