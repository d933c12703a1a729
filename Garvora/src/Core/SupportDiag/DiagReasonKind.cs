namespace Garvora.Core.SupportDiag;

/// <summary>Причина, по которой часть диагностики не ушла.</summary>
public enum DiagReasonKind
{
    Unknown,
    NeedBridge,
    BridgeHttpIssue,
    Network,
    Unauthorized,
    RateLimited,
    WrongRegion,
    ServiceDisabled,
    TooLarge,
    Expired,
    ServerReply,
    ServerIssue,
    Cancelled,
}
