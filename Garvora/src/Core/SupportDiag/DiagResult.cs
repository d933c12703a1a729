namespace Garvora.Core.SupportDiag;

/// <summary>Итог одной отправки диагностики.</summary>
public abstract record DiagResult
{
    /// <summary>Самоотчёт кассира, если отправка шла по его просьбе.</summary>
    public DiagSelfReport? Report { get; init; }

    /// <summary>Итог показывается экраном самоотчёта, а не всплывашкой.</summary>
    public bool IsSelf => Report is not null;

    /// <summary>Всё отправлено по запросу поддержки.</summary>
    public sealed record Sent : DiagResult;

    /// <summary>Отправлено по просьбе кассира; номер обращения и статус моста.</summary>
    public sealed record SelfSent(string Ref, string? BridgeStatus) : DiagResult;

    /// <summary>Журнал кассы ушёл, мост — нет.</summary>
    public sealed record SentBridgeIssue(string BridgeStatus) : DiagResult;

    /// <summary>Не отправлено; причина — код.</summary>
    public sealed record Failed(string Reason) : DiagResult;
}
