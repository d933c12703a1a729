namespace DravaTra.Paper;

/// <summary>Where an order came from, in the order's own raw fields (source, channel, createdVia).</summary>
public sealed record OrderOrigin(string? Source, string? Channel, string? CreatedVia);

/// <summary>Canonical order state, as <see cref="OrderPrintSnapshots"/> folds the raw statuses.</summary>
public enum OrderStatus
{
    Unknown = 0,
    Pending,
    Accepted,
    Completed,
    Cancelled,
}

/// <summary>The account an order snapshot is taken for.</summary>
public sealed record SnapshotPerson(byte[]? AccountId, string? Name);

/// <summary>One ordered item of an order snapshot, as the order's items list holds it.</summary>
public sealed record OrderItem(string? LineId, byte[] ItemId, string Name, double Qty, long? TotalMinor);

/// <summary>A guest's feedback on the order: a rating and an optional comment.</summary>
public sealed record FeedbackSummary(int? Rating, string? Comment);

/// <summary>A problem reported on the order, by code, with an optional message.</summary>
public sealed record Issue(string Code, string? Message);
