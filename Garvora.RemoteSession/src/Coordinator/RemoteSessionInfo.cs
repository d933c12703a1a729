namespace Garvora.RemoteSession.Coordinator
{
    using Garvora.RemoteSession.Contract;

    /// <summary>Session details as reported by the coordinator.</summary>
    public sealed record RemoteSessionInfo(
        string Id, string State, string EndReason, string Scope, string Relation,
        string OperatorName, string OperatorKind, string OperatorFirm,
        long ExpiresAt, long CapAt, HostInfo Host
    );
}
