namespace Garvora.Core.SupportDiag;

/// <summary>Итог отправки журнала по просьбе кассира: что ушло, номер обращения и причина отказа.</summary>
public sealed record DiagSelfReport
{
    public DiagSelfStatus Status { get; init; }
    /// <summary>Номер обращения, который кассир называет поддержке.</summary>
    public string? Ref { get; init; }
    /// <summary>«sent», «failed:код» или null, если часть кассы не отправлялась.</summary>
    public string? PosStatus { get; init; }
    public bool BridgeRequested { get; init; }
    public string? BridgeStatus { get; init; }
    public string? FailureCode { get; init; }
    public DiagReasonKind FailureKind { get; init; }
    public int HttpStatus { get; init; }
    public int? RetryAfterSec { get; init; }
    /// <summary>Хост сервера, куда шла отправка.</summary>
    public string? ApiHost { get; init; }
    public DateTimeOffset At { get; init; }
}
