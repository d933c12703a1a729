using System.Collections.Generic;
using Garvora.Orders.Hall;

namespace DravaTra.App.Session;

/// <summary>
/// Κατάσταση του Barcode Bind overlay: ο κωδικός, το βήμα, η αναζήτηση και οι
/// υποψήφιοι, καθώς και ποιες εκβάσεις είναι διαθέσιμες (σύνδεση, πώληση με
/// τιμή, νέο είδος). <see cref="BarcodeBindUiState"/> record — single UI signal.
/// </summary>
public sealed record BarcodeBindUiState(
    string? Code = null,
    BarcodeBindStep Step = BarcodeBindStep.Pick,
    string Query = "",
    IReadOnlyList<CdnMenuItem>? Candidates = null,
    CdnMenuItem? Item = null,
    string? Ticket = null,
    string? ByName = null,
    bool Busy = false,
    string? Error = null,
    bool CanBind = true,
    bool CanSellByPrice = false,
    bool CanNewItem = false,
    IReadOnlyList<BarcodeNewItemCategory>? NewItemCategories = null,
    IReadOnlyList<string>? NewItemVat = null)
{
    /// <summary>
    /// The overlay counts as open exactly while Code is set; resetting Code to null closes it,
    /// whatever the other fields hold.
    /// </summary>
    public bool Open => Code is not null;
    /// <summary>
    /// CanBind is left out, so the default state with only binding offered has no outcomes.
    /// </summary>
    public bool HasOutcomes => CanSellByPrice || CanNewItem;
}
