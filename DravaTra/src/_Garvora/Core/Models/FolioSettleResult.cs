using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Service;

namespace Garvora.Core.Models;

/// <summary>
/// The end of settling a hotel folio: the <see cref="Status"/>, the hold plan and capture
/// result, the payments to lay on the folio, the settlement's receipt, whether the folio update was
/// taken for the cloud (sent or journaled), and whether the rest of the hold was released (null: no release was tried).
/// </summary>
public sealed record FolioSettleResult(
    FolioSettleStatus Status,
    HoldSettlePlan? HoldPlan,
    CaptureHoldResult? Capture,
    IReadOnlyList<JsonObject>? Payments,
    FolioReceiptOutcome? Receipt,
    bool Delivered,
    bool? Released,
    string? ReleaseError);
