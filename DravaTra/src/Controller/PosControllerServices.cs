using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Offline;
using Garvora.Auth.Orders;
using Garvora.Auth.Storage;
using Garvora.Core.Models;
using Garvora.Core.Storage;
using Garvora.Orders.Data;
using Garvora.Orders.Signals;
using Garvora.Sync.SettingsSync;

namespace DravaTra.Controller;

/// <summary>
/// What the order controller reaches outside itself: the money API (orders are created and changed through it), the
/// signed-in owner and staff member, the device (form factor, station), the network, the guest directory and the shift
/// ledger. The session fills it once at start.
/// </summary>
public sealed class PosControllerServices
{
    /// <summary>The register's live orders feed.</summary>
    public OrdersMonitorPosHost? Orders { get; set; }

    /// <summary>JSON POSTs to the money API (<c>{ApiBase}/…</c>): orders, rounds, discounts, risk events.</summary>
    public MoneyPost? Post { get; set; }

    /// <summary>JSON PUTs to the same API (whole-order replacements).</summary>
    public MoneyPost? Put { get; set; }

    /// <summary>The signed-in account's owner id.</summary>
    public Func<CancellationToken, Task<string>>? OwnerId { get; set; }

    /// <summary>The signed-in staff member (null before sign-in).</summary>
    public Func<StaffIdentity?>? Staff { get; set; }

    public PosFormFactor FormFactor { get; set; } = PosFormFactor.Desktop;

    /// <summary>Whether the cloud answers now.</summary>
    public Func<bool>? IsOnline { get; set; }

    public GuestDirectory? Guests { get; set; }

    public ShiftLedger? ShiftLedger { get; set; }

    /// <summary>This register's id and name (they go on orders and risk events).</summary>
    public string? StationId { get; set; }
    public string? StationName { get; set; }

    /// <summary>The location the register works at when no ticket names one.</summary>
    public Func<string?>? HomeLocationId { get; set; }

    /// <summary>The locations' published menus: the kept copy at once, then the fresh one.</summary>
    public MenuRepositorySource? Menu { get; set; }

    /// <summary>The account's product catalogue (barcodes, SKUs).</summary>
    public ProductsRepositorySource? Products { get; set; }

    /// <summary>The fiscal register of a location (bridge, else cloud relay).</summary>
    public PosFiscalChannel? Fiscal { get; set; }

    /// <summary>Where the live KDS draft of the ticket goes.</summary>
    public PosKdsDraftChannel? KdsDraft { get; set; }

    /// <summary>The locations' view settings: the local copy and the cloud's.</summary>
    public IPosViewSettingsSource? ViewSettings { get; set; }

    /// <summary>The workspace the cashier picked for a location (kept in the register's prefs); null when none was picked.</summary>
    public Func<string, string?>? WorkspaceChoice { get; set; }

    /// <summary>Refunds and sales that must finish after a restart.</summary>
    public SagaStore? RefundSagas { get; set; }
    public SagaStore? SaleSagas { get; set; }

    /// <summary>The role permissions of the account (loaded once, then kept).</summary>
    public Func<CancellationToken, Task<PosPermissionsConfig?>>? Permissions { get; set; }

    /// <summary>The shift commands through the sync journal.</summary>
    public Func<ShiftJournalCommands>? ShiftJournal { get; set; }

    /// <summary>The receipt commands through the sync journal; null while the journal is not running.</summary>
    public Func<ReceiptsJournal?>? ReceiptsJournal { get; set; }

    /// <summary>Whether an order's payment is still unsure (sent, not confirmed) or still queued in the journal.</summary>
    public Func<string, CancellationToken, Task<bool>>? PaymentUnreconciled { get; set; }
    public Func<string, CancellationToken, Task<bool>>? PaymentQueued { get; set; }

    /// <summary>The account's object storage (through the local copy) and its data bucket: files the controller reads itself (coupon codes).</summary>
    public IS3Storing? Storage { get; set; }
    public Func<string>? DataBucket { get; set; }

    /// <summary>The local copy of cloud files in the signed-in person's scope (reads without the network).</summary>
    public ILocalCopyPort? Copy { get; set; }

    /// <summary>Numbers for documents made offline; they continue across restarts.</summary>
    public OfflineRefIssuer? OfflineRefs { get; set; }

    /// <summary>A location's void policy (reason, waste choice, approval).</summary>
    public Func<string?, VoidPolicy>? VoidPolicyOf { get; set; }

    /// <summary>A location's own reasons for returns.</summary>
    public Func<string?, IReadOnlyList<TakingReason>>? ReturnReasonsOf { get; set; }

    /// <summary>Opens a location's receipts database (null when there is none).</summary>
    public Func<string, CancellationToken, Task<IReceiptsDb?>>? ReceiptsDb { get; set; }
}
