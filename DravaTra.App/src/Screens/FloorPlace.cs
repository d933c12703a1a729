using Garvora.Orders.Hall;

namespace DravaTra.App.Screens;

/// <summary>Одно место на холсте этажа — экранное представление <see cref="TableFloorView"/>.</summary>
internal sealed record FloorPlace(
    string Description,
    TableFloorView View,
    string? ReservationBadge = null,
    string? WaiterInitials = null,
    string? HoldLabel = null,
    string? AmountLabel = null,
    bool Selected = false,
    string? OrderLabel = null);
