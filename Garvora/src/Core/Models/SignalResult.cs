namespace Garvora.Core.Models;

/// <summary>
/// Result of submitting a signal: accepted or not, the delivery status (<c>pending</c>,
/// <c>delivered</c>, <c>failed</c>), the command id the journal gave, and the error code of a refusal.
/// </summary>
public sealed record SignalResult(bool Success, string DeliveryStatus, string? CommandId = null, string? Error = null, DateTimeOffset? At = null);
