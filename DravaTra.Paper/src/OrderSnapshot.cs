/*
 * Defines immutable positional records that together hold a point-in-time view of one order:
 * identifiers, external numbering, flags, status, timing, people, notes, money, items, handoff
 * details, feedback and issues. The nested records only group related fields, and nothing here
 * computes or validates values.
 */
using System.Collections.Generic;

namespace DravaTra.Paper
{
    /// <summary>
    /// Equality compares byte arrays and lists by reference, so two snapshots with equal contents
    /// but separate arrays or lists are not equal.
    /// </summary>
    public sealed record OrderSnapshot(
        byte[] OrderId,
        byte[] StoreId,
        byte[] ConfigId,
        byte[]? CoalitionId,
        string? ExternalNumber,
        string? ExternalDay,
        int? ExternalWeek,
        string? ExternalMonth,
        string? ExternalYear,
        OrderOrigin? Origin,
        byte[]? LastByAccountId,
        byte[]? LastOrderAccountId,
        bool? ReserveCutlery,
        bool? ReservePacking,
        bool? OptionRepeatable,
        bool? DynamicFeedback,
        string? Language,
        OrderStatus CurrentStatus,
        SnapshotTimes Times,
        SnapshotPerson Person,
        SnapshotLocation Location,
        SnapshotGuest? Guest,
        byte[]? FavoriteGroupId,
        string? FavoriteName,
        string? FavoriteNote,
        SnapshotNotes Notes,
        SnapshotCutlery Cutlery,
        SnapshotMoney Money,
        IReadOnlyList<OrderItem> Items,
        SnapshotHandoff Handoff,
        IReadOnlyList<FeedbackSummary> Feedbacks,
        IReadOnlyList<Issue> Issues);

    /// <summary>
    /// Only Received is required, while each later time may be null.
    /// </summary>
    public sealed record SnapshotTimes(
        SnapshotTime Received,
        SnapshotTime? Accepted,
        SnapshotTime? PrepareFrom,
        SnapshotTime? ReadyBy,
        SnapshotTime? DeliverBy,
        bool Preorder,
        bool Asap);

    public sealed record SnapshotGuest(
        string Name,
        string? Phone,
        bool ContactViaPlatform);

    public sealed record SnapshotNotes(string? Order, string? Courier);

    public sealed record SnapshotCutlery(string? Status, int? Count);

    /// <summary>
    /// Amounts are whole long values, with currency and exponent kept in separate fields, and every
    /// one of them except Payment may be null.
    /// </summary>
    public sealed record SnapshotMoney(
        string? Currency,
        int? Exponent,
        long? TotalMinor,
        long? DeliveryFeeMinor,
        long? PackagingFeeMinor,
        long? TipMinor,
        long? DiscountMinor,
        IReadOnlyList<string>? PromoCodes,
        SnapshotPayment Payment);

    public sealed record SnapshotHandoff(string? PickupCode, string? Shelf);
}
