namespace DravaTra.App.Session;

/// <summary>A kitchen ticket line held for retry: item id, quantity and flag.</summary>
public sealed record PosKitchenRetryLine(string Id, double Q, bool U = false);

/// <summary>
/// One order's kitchen ticket waiting for a retry: the order, domain, location and station,
/// the operation id and batch number, the base and next lines, the attempt count, and the
/// first and next attempt timestamps.
/// </summary>
public sealed record PosKitchenRetry(string OrderId, string Domain, string LocationId, string StationId,
    string OpId, int BatchNo, IReadOnlyList<PosKitchenRetryLine> Base, IReadOnlyList<PosKitchenRetryLine> Next,
    int Attempts, long FirstAt, long NextAt);

/// <summary>An order whose kitchen command is still pending, with the time it was recorded.</summary>
public sealed record PosKitchenPendingOrder(string OrderId, string Domain, string LocationId, long At);
