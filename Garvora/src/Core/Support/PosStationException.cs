namespace Garvora.Core.Support;

/// <summary>Станция кассы не может работать автономно; сообщение — готовый текст для кассира, <see cref="Code"/> — код отказа станции.</summary>
public sealed class PosStationException(string message) : Exception(message)
{
    /// <summary>Код отказа (<c>locked</c>, <c>delegation_not_granted</c>, …); null, когда его нет.</summary>
    public string? Code { get; init; }
}
