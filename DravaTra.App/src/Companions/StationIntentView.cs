/*
 * Parses one station money intent from a JSON object into an immutable record and derives status
 * flags from its state string. Parse reads each field through the Str and Long helpers: missing
 * strings become null, empty or the fiscal type, and missing numbers become 0. It takes the
 * receipt medium from the nested doc object through MediumOf. The computed properties sort the
 * state values into finished, open and unknown groups, and LegalCashierId chooses, by the
 * legalCashier value, which actor answers as cashier.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Session;

namespace DravaTra.App.Companions;

/// Один интент денежной авторизации станции
/// («Денежное действие = ожидающий интент»). Данные POS рендерит
/// из имеющихся на станции фактов.
/// Формат — контракт sync/moneyIntents.js compactIntent: строки
/// nullable, ПУСТАЯ строка = нет факта; состояния —
/// awaiting_approval → approved|rejected_by_cashier → executing →
/// succeeded|failed_before_execution, ветвь executing →
/// unknown + reconciledBy + reconcileEvidence.
public sealed record StationIntentView
{
    /// Состояния — строка-в-строку sync/moneyIntents.js
    /// INTENT_STATES: кассовый контракт единый.
    public const string AwaitingApproval = "awaiting_approval";
    public const string Approved = "approved";
    public const string Executing = "executing";
    public const string Succeeded = "succeeded";
    public const string FailedBeforeExecution = "failed_before_execution";
    public const string Unknown = "unknown";
    public const string RejectedByCashier = "rejected_by_cashier";
    public const string ReconciledSucceeded = "reconciled_succeeded";
    public const string ReconciledFailed = "reconciled_failed";
    /// Тип интента.
    public const string TypeFiscal = "fiscal";
    public const string TypePayment = "payment";
    /// doc.outcome: issued — выдан, not_issued — не выдан.
    public const string OutcomeIssued = "issued";
    public const string OutcomeNotIssued = "not_issued";
    /// Провенанс записи: наблюдаемо по журналу.
    public const string ByJournal = "journal";

    public string IntentId { get; init; } = "";
    public string Type { get; init; } = TypeFiscal;
    public string SettlementId { get; init; } = "";
    public string? OrderId { get; init; }
    public string? FiscalKind { get; init; }
    public long FiscalVersion { get; init; }
    /// <summary>
    /// An absent state stays an empty string, and none of the flags below match it, so such an
    /// intent counts as neither open nor final.
    /// </summary>
    public string State { get; init; } = "";
    public string? Approval { get; init; }
    public string? ActorId { get; init; }
    public string? ApprovedBy { get; init; }
    public string? LegalCashier { get; init; }
    public long AmountMinor { get; init; }
    public string? RefundId { get; init; }
    public string? Code { get; init; }
    public string? Detail { get; init; }
    public string? ReconciledBy { get; init; }
    public string? ReconcileEvidence { get; init; }
    public bool NeedsCashier { get; init; }
    public string? CashierReason { get; init; }
    public string? Medium { get; init; }
    /// <summary>
    /// Unknown is in neither Done nor Failed, so an unknown outcome stays non-final until it
    /// becomes reconciled_succeeded or reconciled_failed.
    /// </summary>
    public bool Done => State is Succeeded or ReconciledSucceeded;
    public bool Failed => State is FailedBeforeExecution or RejectedByCashier
        or ReconciledFailed;
    public bool Final => Done || Failed;
    public bool AwaitsCashier => State == AwaitingApproval;
    public bool OutcomeUnknown => State == Unknown;
    /// <summary>
    /// Approved and executing both count as running, so the approval step and the execution step
    /// share the one Active list.
    /// </summary>
    public bool InProgress => State is Approved or Executing;
    /// Неопознанный исход сверяет КАССИР — только при needsCashier.
    public bool AwaitsCashierReconcile =>
        OutcomeUnknown && NeedsCashier;
    /// Кто отвечает как кассир — решает LegalCashier;
    /// неизвестное значение → null.
    public string? LegalCashierId => LegalCashier switch
    {
        "requester" => ActorId,
        "approver" => ApprovedBy ?? ActorId,
        "issuer" => Approval == "none" ? ActorId : ApprovedBy,
        _ => (string?)null,
    };

    /// <summary>
    /// Returns null for a null object or an absent intentId; every other field falls back to a
    /// default instead of rejecting the object.
    /// </summary>
    public static StationIntentView? Parse(JsonObject? o)
    {
        var id = o?.Str("intentId");
        if (id is null)
        {
            return null;
        }

        // NeedsCashier is true only for a JSON boolean true, so a missing value or a string "true"
        // yields false.
        return new StationIntentView
        {
            IntentId = id,
            Type = o!.Str("type") ?? TypeFiscal,
            SettlementId = o.Str("settlementId") ?? "",
            OrderId = o.Str("orderId"),
            FiscalKind = o.Str("fiscalKind"),
            FiscalVersion = o.Long("fiscalVersion") ?? 0,
            State = o.Str("state") ?? "",
            Approval = o.Str("approval"),
            ActorId = o.Str("actorId"),
            ApprovedBy = o.Str("approvedBy"),
            LegalCashier = o.Str("legalCashier"),
            AmountMinor = o.Long("amountMinor") ?? 0,
            RefundId = o.Str("refundId"),
            Code = o.Str("code"),
            Detail = o.Str("detail"),
            ReconciledBy = o.Str("reconciledBy"),
            ReconcileEvidence = o.Str("reconcileEvidence"),
            NeedsCashier = o["needsCashier"] is JsonValue v && v.TryGetValue<bool>(out var b) && b,
            CashierReason = o.Str("cashierReason"),
            Medium = MediumOf(o["doc"] as JsonObject),
        };
    }

    /// Форма чека лежит в doc.medium («electronic» / «paper»);
    /// булевы флаги electronically / electronic / paper — fallback.
    public static string? MediumOf(JsonObject? doc)
    {
        // Without a doc object there is no medium fact, so the result is null.
        if (doc is null)
        {
            return null;
        }

        // An explicit medium of paper or electronic wins; any other value, or none, falls through
        // to the boolean flags.
        switch (doc.Str("medium"))
        {
            case "paper": return "paper";
            case "electronic": return "electronic";
        }

        // The electronic flags are checked before paper, so a doc with both electronic and paper
        // set to true gives "electronic".
        if (HasFlag("electronically") || HasFlag("electronic"))
        {
            return "electronic";
        }

        // For example, {"medium":"card","paper":true} falls through the switch and returns
        // "paper", while a doc with no usable fact returns null.
        return HasFlag("paper") ? "paper" : null;

        // Only a JSON boolean true counts as set; false, a missing key or a non-boolean value all
        // read as unset.
        bool HasFlag(string k) => doc[k] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
    }
}
