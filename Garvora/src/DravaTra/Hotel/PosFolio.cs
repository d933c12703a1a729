using Garvora.Core.Signal;

namespace DravaTra.Hotel;

/// <summary>Открытый счёт (фолио) гостя гостиницы.</summary>
public sealed record PosFolio
{
    public string Id { get; init; } = "";
    /// <summary>Подпись счёта: имя гостя или название счёта.</summary>
    public string? Label { get; init; }
    /// <summary>Номер (элемент плана зала); null — счёт без номера (барный счёт).</summary>
    public string? RoomId { get; init; }
    public string? Currency { get; init; }
    /// <summary>Когда счёт открыт (ISO-8601 UTC).</summary>
    public string? OpenedAt { get; init; }
    /// <summary>Начисления на счёт; начисление заказа имеет id <c>order-{orderId}</c>.</summary>
    public IReadOnlyList<PosFolioLine> Charges { get; init; } = [];
    public IReadOnlyList<PosFolioLine> Payments { get; init; } = [];
    public IReadOnlyList<PosFolioHold>? Holds { get; init; }
    /// <summary>Холды счёта; пустой список, когда их нет.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public IReadOnlyList<PosFolioHold> HoldList => Holds ?? [];
    /// <summary>Гостиница закрыла начисления на счёт.</summary>
    public bool NoPost { get; init; }
    /// <summary>Предел остатка счёта; null — без предела.</summary>
    public double? ChargeLimit { get; init; }
    /// <summary>Момент, с которого владелец закрыл счёт к расчёту (ISO-8601 UTC).</summary>
    public string? SettleBlockedAt { get; init; }
    /// <summary>Отказы гостиницы в начислениях.</summary>
    public IReadOnlyList<Rejection> Rejections { get; init; } = [];

    /// <summary>Почему на счёт нельзя начислить <paramref name="amount"/>: <c>no_post</c>, <c>charge_limit</c>; null — можно.</summary>
    public string? ChargeBlock(double amount) =>
        NoPost ? "no_post"
        : ChargeLimit is { } limit && Math.Round(Balance + amount, 2, MidpointRounding.AwayFromZero) > limit + 0.004 ? "charge_limit"
        : null;

    /// <summary>Остаток к оплате: начисления минус оплаты (нечисловые суммы не считаются).</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double Balance => Math.Round(Sum(Charges) - Sum(Payments), 2, MidpointRounding.AwayFromZero);

    private static double Sum(IReadOnlyList<PosFolioLine> lines) => lines.Sum(l => double.IsFinite(l.Amount) ? l.Amount : 0);

    /// <summary>Отказ гостиницы в начислении: когда и почему.</summary>
    public sealed record Rejection(string At, string Reason);
}
