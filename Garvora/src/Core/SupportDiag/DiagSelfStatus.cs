namespace Garvora.Core.SupportDiag;

/// <summary>Итог самоотчёта кассира. Success/Queued/Failure — те же значения под именами экрана результата.</summary>
public enum DiagSelfStatus
{
    Sent,
    Partial,
    Failed,
    Success = Sent,
    Queued = Partial,
    Failure = Failed,
}
