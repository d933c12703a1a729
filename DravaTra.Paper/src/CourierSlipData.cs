namespace DravaTra.Paper;

/// <summary>
/// Typed input for <see cref="CourierSlip"/>. Carries the
/// addressing block, aggregator metadata, body lines, and the
/// label overlay the cue tree <c>courier.*</c> reads from.
/// </summary>
/// <param name="OrderNumber">
/// The order number as displayed, e.g. <c>"0042"</c>.
/// </param>
/// <param name="Channel">
/// Display string for the order's channel.
/// </param>
/// <param name="At">
/// Display string for the order's time.
/// </param>
/// <param name="Total">
/// Pre-formatted total string, e.g. <c>"$16.50"</c>.
/// </param>
/// <param name="Lines">
/// Body lines in print order.
/// </param>
/// <param name="Labels">
/// Label overlay keyed by <c>courier.*</c> entries.
/// </param>
public sealed record CourierSlipData(
    string OrderNumber,
    string Channel,
    string At,
    string Total,
    IReadOnlyList<CourierSlipLine> Lines,
    IReadOnlyDictionary<string, string> Labels)
{
    /// <summary>
    /// Venue name for the location header. Null
    /// when the venue hasn't declared one.
    /// </summary>
    public string? LocationName { get; init; }

    /// <summary>
    /// Ready-by time string for the location row.
    /// </summary>
    public string? ReadyBy { get; init; }

    /// <summary>
    /// IANA time zone the location header reads the wall clock
    /// in. Null when the venue hasn't declared one.
    /// </summary>
    public string? TimeZone { get; init; }

    /// <summary>
    /// Customer street address.
    /// </summary>
    public string? Address { get; init; }

    /// <summary>
    /// Entrance of the delivery address.
    /// </summary>
    public string? Entrance { get; init; }

    /// <summary>
    /// Floor of the delivery address.
    /// </summary>
    public string? Floor { get; init; }

    /// <summary>
    /// Apartment / unit number.
    /// </summary>
    public string? Apartment { get; init; }

    /// <summary>
    /// Door-code line.
    /// </summary>
    public string? DoorCode { get; init; }

    /// <summary>
    /// Landmark near the delivery address.
    /// </summary>
    public string? Landmark { get; init; }

    /// <summary>
    /// Customer contact phone.
    /// </summary>
    public string? Phone { get; init; }

    /// <summary>
    /// Customer name.
    /// </summary>
    public string? CustomerName { get; init; }

    /// <summary>
    /// Free-text comment from the customer's delivery form.
    /// Separate from <see cref="OrderNote"/>.
    /// </summary>
    public string? Comment { get; init; }

    /// <summary>
    /// Operator-typed order note.
    /// </summary>
    public string? OrderNote { get; init; }

    /// <summary>
    /// Aggregator source code.
    /// </summary>
    public string? Source { get; init; }

    /// <summary>
    /// Aggregator's reference for the order on their side.
    /// </summary>
    public string? ExternalNumber { get; init; }

    /// <summary>
    /// Franchise / brand suffix.
    /// </summary>
    public string? Brand { get; init; }

    /// <summary>
    /// Restaurant-generated pickup code. Null on orders that
    /// don't carry one.
    /// </summary>
    public string? PickupCode { get; init; }

    /// <summary>
    /// True when the operator marked the cart incomplete.
    /// </summary>
    public bool Incomplete { get; init; }

    /// <summary>
    /// True when the order is cancelled.
    /// </summary>
    public bool Cancelled { get; init; }

    /// <summary>
    /// Pre-formatted delivery fee for the money block, e.g.
    /// <c>"$2.50"</c>.
    /// </summary>
    public string? DeliveryFee { get; init; }

    /// <summary>
    /// True when the order is paid.
    /// </summary>
    public bool Paid { get; init; }

    /// <summary>
    /// Pre-formatted payment status string.
    /// </summary>
    public string? PayState { get; init; }

    /// <summary>
    /// Pre-formatted paid amount for the payment block, e.g.
    /// <c>"$16.50"</c>.
    /// </summary>
    public string? PaidAmount { get; init; }

    /// <summary>
    /// Pre-formatted remaining amount the customer owes, e.g.
    /// <c>"$16.50"</c>.
    /// </summary>
    public string? Due { get; init; }

    /// <summary>
    /// True when the platform courier collects the order.
    /// </summary>
    public bool PlatformCourierCollects { get; init; }

    /// <summary>
    /// Pre-rendered payment method string for the payment block.
    /// </summary>
    public string? PayMethod { get; init; }

    /// <summary>
    /// Pre-formatted denomination the customer plans to use for
    /// change, e.g. <c>"$20.00"</c>.
    /// </summary>
    public string? ChangeFrom { get; init; }

    /// <summary>
    /// Pre-formatted change amount for the payment block, e.g.
    /// <c>"$3.50"</c>.
    /// </summary>
    public string? Change { get; init; }

    /// <summary>
    /// Platform-courier route URL.
    /// </summary>
    public string? RouteUrl { get; init; }
}
