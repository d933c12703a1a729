namespace Garvora.Core.Cache;

/// <summary>
/// Whose choices the memory holds: account key, location, installation, workspace, operator.
/// A record, so two scopes are equal when every part is.
/// </summary>
public sealed record PosChoiceScope(string AccountId, string LocationId, string? InstallationId, string? WorkspaceId, string? OperatorId);
