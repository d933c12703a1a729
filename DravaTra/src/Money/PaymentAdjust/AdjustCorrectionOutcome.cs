using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>A correction document sent to the fiscal register: done (with the register's reply), or failed; <see cref="Definite"/> is false when it is not known whether it printed.</summary>
public sealed record AdjustCorrectionOutcome(bool Ok, JsonNode? Data, string? Error, bool Definite);
