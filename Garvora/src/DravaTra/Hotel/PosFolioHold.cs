namespace DravaTra.Hotel;

/// <summary>Холд (pre-auth) карты на счёте гостя.</summary>
public sealed record PosFolioHold
{
    /// <summary>Сумма холда на карте в минорных единицах.</summary>
    public long AmountMinor { get; init; }
    /// <summary>Операция, которой холд поставлен.</summary>
    public string OpId { get; init; } = "";
    public string? Currency { get; init; }
    /// <summary><c>held</c> — действует, <c>captured</c> — списан, <c>voided</c> — снят.</summary>
    public string Status { get; init; } = "held";
    /// <summary>Когда холд поставлен или изменён (ISO-8601 UTC).</summary>
    public string At { get; init; } = "";
    /// <summary>Терминал, на котором стоит холд; null — терминал моста.</summary>
    public string? DeviceId { get; init; }
    public string? Vendor { get; init; }
    public string? TransactionId { get; init; }
    public string? CardMask { get; init; }
    public string? Brand { get; init; }
}
