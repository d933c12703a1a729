namespace DravaTra.Host;

/// <summary>
/// The order a remote approval is asked about, as the supervisor sees it: its id, the revision the cashier looks at,
/// the orders folder, the bill's total and lines, whether the ticket holds lines not yet saved, and the scope.
/// </summary>
public sealed record RemoteApprovalContext(string? OrderId, long Revision, string? Folder, double? Total, int Lines, bool Unsaved,
    RemoteApprovalScope Scope);
