using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

/// <summary>
/// The taking screen's state as one snapshot: the location and its view, the menu, the ticket (new, sent and saved
/// lines), the order it adds to, guests and table, discounts, delivery, and what is running. The screen renders it;
/// <see cref="PosOrderController"/> is the only writer. Sums derive from the lines, so they never disagree.
/// </summary>
public sealed record TakingUi
{
    /// <summary>The taking surface is open (a location is chosen).</summary>
    public bool Active { get; init; }

    public LocationInfo? Location { get; init; }
    public PosViewSettings View { get; init; } = PosViewSettings.Empty;
    public string Currency { get; init; } = "";
    public string Locale { get; init; } = "en";

    // ── menu ──
    public IReadOnlyList<CdnCategory> Categories { get; init; } = [];

    /// <summary>The category tree's nodes (parents included) for tree navigation; empty for a flat menu.</summary>
    public IReadOnlyList<CdnCategory> CategoryNodes { get; init; } = [];
    public bool Loading { get; init; }
    public bool MenuLoadFailed { get; init; }

    /// <summary>When the menu shown was fetched (ms); null for a fresh one.</summary>
    public long? MenuCachedAtMs { get; init; }

    /// <summary>Items outside the menu period in force now.</summary>
    public IReadOnlySet<string> OffScheduleIds { get; init; } = new HashSet<string>();

    /// <summary>The item whose options sheet is open, and the choices it opens with.</summary>
    public CdnMenuItem? Editing { get; init; }
    public PosItemOptionsPreset? EditingPreset { get; init; }

    // ── ticket ──
    /// <summary>
    /// The ticket's lines: on a live order those the kitchen has (<see cref="TicketLine.KitchenLocked"/>), then the new
    /// ones.
    /// </summary>
    public IReadOnlyList<TicketLine> Lines { get; init; } = [];

    /// <summary>
    /// Lines of <see cref="TargetOrder"/> already sent: on a live order the locked lines of <see cref="Lines"/> (set, they
    /// replace them), on a parked one its saved lines (the screen's "sent" block).
    /// </summary>
    public IReadOnlyList<TicketLine> SentLines
    {
        get => DraftMode ? SavedLines : [.. Lines.Where(l => l.KitchenLocked)];
        init => Lines = [.. value.Select(l => l with { KitchenLocked = true }), .. Lines.Where(l => !l.KitchenLocked)];
    }

    /// <summary>Lines of <see cref="TargetOrder"/> as last saved: a parked order's, or a live order's as the kitchen has them.</summary>
    public IReadOnlyList<TicketLine> SavedLines { get; init; } = [];

    /// <summary>The order the ticket adds to; null for a new order.</summary>
    public OrderSummary? TargetOrder { get; init; }

    /// <summary>The target is a parked order: its lines are edited in place rather than sent as a new round.</summary>
    public bool DraftMode { get; init; }
    public bool Submitting { get; init; }
    public string? Error { get; init; }
    public IReadOnlyList<string> CancelReasons { get; init; } = [];
    public string? DatabaseId { get; init; }

    public string? OrderNotes { get; init; }
    public string? SentNotes { get; init; }
    public GuestAllergy? GuestAllergy { get; init; }
    public GuestAllergy? SentGuestAllergy { get; init; }
    public string? TabName { get; init; }
    public string? SentTabName { get; init; }

    // ── hall ──
    public TableCode? Table { get; init; }
    public IReadOnlyList<TableCode> AvailableTables { get; init; } = [];
    public int? Guests { get; init; }
    public int? SentGuests { get; init; }

    /// <summary>The guest new lines go to; 0 is "shared".</summary>
    public int ActiveGuestNo { get; init; }
    public bool KitchenRush { get; init; }

    // ── order type, customer, schedule ──
    public string? OrderType { get; init; }

    /// <summary>The own name of an order type the location defines beyond the standard ones.</summary>
    public string? CustomOrderType { get; init; }
    public bool OrderTypeLocked { get; init; }

    /// <summary>What set the order type on its own (a table pick, a delivery address); null when the cashier chose it.</summary>
    public string? OrderTypeAutoFrom { get; init; }
    public PosTicketCustomer? Customer { get; init; }
    public string? ScheduledFor { get; init; }
    public PreorderInfo? Preorder { get; init; }
    public bool PreorderCanRelease { get; init; }
    public HandoffDetails? Handoff { get; init; }
    public string? FolioId { get; init; }

    /// <summary>The refund receipt this ticket exchanges goods for; null for a plain sale.</summary>
    public string? ExchangeForReceiptId { get; init; }

    // ── discounts, fees ──
    public PosCheckDiscountRule? ManualDiscount { get; init; }
    public PosAppliedCoupon? Coupon { get; init; }
    public ScheduledDiscountInfo? ScheduledDiscount { get; init; }
    public PosTicketTip? TicketTip { get; init; }

    /// <summary>Combo offers the cashier dismissed on this ticket (their signatures); they are not offered again.</summary>
    public IReadOnlySet<string> DismissedComboSuggestions { get; init; } = new HashSet<string>();

    // ── delivery ──
    public bool IsDeliveryTicket { get; init; }
    public DeliveryDraft? Delivery { get; init; }
    public DeliveryQuoteInfo? DeliveryQuote { get; init; }
    public bool DeliveryStale { get; init; }

    /// <summary>The fee the location's delivery rules give for this cart; null when they give none.</summary>
    public double? DeliveryFeeForCart { get; init; }
    public DeliveryNoticeSet DeliveryNotices { get; init; } = DeliveryNoticeSet.None;

    /// <summary>A delivery ticket may be sent: name, phone and address given and not outside the zone.</summary>
    public bool DeliveryValid => !IsDeliveryTicket || Delivery is { } d
        && !string.IsNullOrWhiteSpace(d.Name) && !string.IsNullOrWhiteSpace(d.Phone)
        && !string.IsNullOrWhiteSpace(d.Address) && !DeliveryNotices.OutsideZone;

    /// <summary>An address is typed and no quote is running.</summary>
    public bool DeliveryCanQuote => IsDeliveryTicket && Delivery is { Geocoding: false } d && !string.IsNullOrWhiteSpace(d.Address);

    // ── derived ──
    /// <summary>Lines not sent yet (the kitchen gets exactly these); a sample ticket may set it.</summary>
    public int UnsentCount { get => _unsentCount ?? Lines.Count(l => !l.KitchenLocked); init => _unsentCount = value; }

    private readonly int? _unsentCount;

    /// <summary>Pieces the next kitchen round carries (weighed lines count once).</summary>
    public int NewCount => Lines.Where(l => !l.KitchenLocked).Sum(l => l.SoldByWeight ? 1 : (int)Math.Ceiling(Math.Max(0, l.Quantity)));

    /// <summary>Guests in the guest bar: the count set, or the highest guest a line has.</summary>
    public int GuestBarCount => Math.Max(Guests ?? 0, Lines.Select(l => l.GuestNo ?? 0).DefaultIfEmpty(0).Max());

    /// <summary>Every line of the order: sent, then new (a parked order's saved lines stand for the sent ones).</summary>
    public IEnumerable<TicketLine> AllLines => DraftMode ? SavedLines.Concat(Lines) : Lines;

    /// <summary>The lines' totals (each after its line discount).</summary>
    public double Subtotal => Money(AllLines.Sum(l => l.LineTotal));

    /// <summary>What order-level discounts apply to.</summary>
    public double CheckDiscountBase => Subtotal;

    public double ManualDiscountAmount => ManualDiscount?.AmountOf(CheckDiscountBase) ?? 0;
    public double CouponOrderAmount => Math.Min(Coupon?.Amount ?? 0, CheckDiscountBase);

    /// <summary>The scheduled (happy-hour) discount in money.</summary>
    public double CheckRuleAmount => ScheduledDiscount is { } s ? Money(CheckDiscountBase * Math.Clamp(s.Percent, 0, 100) / 100) : 0;

    /// <summary>All order discounts together, never more than the base.</summary>
    public double CheckDiscountAmount => Money(Math.Min(CheckDiscountBase, ManualDiscountAmount + CouponOrderAmount + CheckRuleAmount));

    /// <summary>The table's service charge: a percent of the discounted sum or a fixed amount.</summary>
    public double ServiceFeeAmount => Table is { ServiceChargeEnabled: true } t && Subtotal > 0
        ? Money(t.ServiceChargeType is "percent" or "percentage" ? (Subtotal - CheckDiscountAmount) * t.ServiceChargeValue / 100 : t.ServiceChargeValue)
        : 0;

    public double DeliveryFeeAmount => IsDeliveryTicket ? Money(Delivery?.ManualFee ?? DeliveryFeeForCart ?? 0) : 0;

    /// <summary>What the guest pays for the order.</summary>
    public double Total => Money(Subtotal - CheckDiscountAmount + ServiceFeeAmount + DeliveryFeeAmount);

    /// <summary>Whether the item is outside the menu period in force.</summary>
    public bool OffSchedule(CdnMenuItem item) => OffScheduleIds.Contains(item.Id);

    private static double Money(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>The reservation a preorder ticket belongs to.</summary>
    public sealed record PreorderInfo(Reservation Reservation);

    /// <summary>A scheduled discount in force now (happy hour): its label and percent.</summary>
    public sealed record ScheduledDiscountInfo(string Label, double Percent);

    /// <summary>The delivery details typed on the ticket and the geocoding state of the address.</summary>
    public sealed record DeliveryDraft(string Name, string Phone, string Address, string? Notes, double? ManualFee,
        bool Geocoding = false, bool GeocodeMissed = false, string? PayMethod = null);

    /// <summary>The delivery quote for the address: zone, distance, time and the zone's fee rules.</summary>
    public sealed record DeliveryQuoteInfo(string? ZoneLabel, double? DistanceKm, int? EtaMinutes, double Fee,
        double? MinOrder, double? FreeFrom, bool OutsideZone);

    /// <summary>What the delivery rules say about this cart.</summary>
    public sealed record DeliveryNoticeSet(bool OutsideZone, double? BelowMinOrder, double? FreeByThreshold)
    {
        public static DeliveryNoticeSet None { get; } = new(false, null, null);
    }
}
