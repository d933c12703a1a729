using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Hotel;
using Garvora.Core.Models;

namespace DravaTra.Service;

/// <summary>
/// What settling a folio works with: the card terminal that holds the guest's card, the receipt of the settlement, the
/// folio update signal, saving a hold's new state, the clock, the open shift and the folio's currency.
/// </summary>
public sealed record FolioSettleDeps(
    IHoldBridge Bridge,
    Func<FolioSettlePlan, CancellationToken, Task<FolioReceiptOutcome>> RecordReceipt,
    Func<JsonObject, CancellationToken, Task<SignalResult>> WriteUpdate,
    Func<PosFolioHold, CancellationToken, Task> SaveHold,
    Func<DateTimeOffset> Now,
    string ShiftId,
    string Currency);
