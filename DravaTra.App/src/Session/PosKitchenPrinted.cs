
namespace DravaTra.App.Session;

/// <summary>Итог печати кухонного билета на станции ресторана: заказ, станция, исход,
/// причина и id операции.</summary>
public sealed record PosKitchenPrinted(
    string? OrderId,
    string StationId,
    string Outcome,
    string? Reason,
    string? OpId);
