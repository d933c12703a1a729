using System.Text.Json;

namespace Garvora.RemoteSession;

/// <summary>
/// Connection-state picture for the remote-session panel.
///
/// Equality is VALUE-based: the panel compares states with `==`, which must
/// be content-equal, so each state is a `sealed record`.
/// </summary>
public abstract record RemoteUiState
{
    /// <summary>True when no session is in progress: Idle, Ended or
    /// Failed.</summary>
    public bool IsQuiet => this is Idle or Ended or Failed;

    /// <summary>Which flow a state belongs to (for surfacing/labels).</summary>
    public RemoteStateKind Kind => this switch
    {
        Starting  => RemoteStateKind.Starting,
        Offering  => RemoteStateKind.Offering,
        Hosting   => RemoteStateKind.Hosting,
        Ended     => RemoteStateKind.Ended,
        Failed    => RemoteStateKind.Failed,
        _         => RemoteStateKind.Idle,
    };

    /// <summary>
    /// Idle has no arm of its own in Kind and reaches it through the default arm.
    /// </summary>
    public sealed record Idle : RemoteUiState;

    public sealed record Starting : RemoteUiState;

    // Help is OFFERED and awaiting the decision.
    public sealed record Offering(long ExpiresAt) : RemoteUiState;

    // Helper JOINED.
    public sealed record Hosting(
        string SessionId,
        string Operator,
        string Firm,
        string OperatorKind,
        string Scope,
        string Phase,
        string PauseReason,
        long ExpiresAt,
        long CapAt,
        bool Extending = false) : RemoteUiState
    {
        /// <summary>
        /// True only while the cap lies later than the current expiry, e.g. ExpiresAt 1000 with
        /// CapAt 1600 allows extending, while equal values do not.
        /// </summary>
        public bool CanExtend => CapAt > ExpiresAt;
    }

    /// <summary>
    /// Ended and Failed still count as quiet, like Idle.
    /// </summary>
    public sealed record Ended(string Reason) : RemoteUiState;

    public sealed record Failed(string Code) : RemoteUiState;
}
