using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Models;

namespace DravaTra.Controller;

/// <summary>
/// What the order controller reaches outside itself: the money API (orders are created and changed through it), the
/// signed-in owner and staff member, the device (form factor, station), the network, the guest directory and the shift
/// ledger. The session fills it once at start.
/// </summary>
public sealed class PosControllerServices
{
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
}
