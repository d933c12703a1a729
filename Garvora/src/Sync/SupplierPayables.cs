using System.Text.Json.Nodes;

namespace Garvora.Sync;

/// <summary>Supplier payables fed by the register's cash pay-outs.</summary>
public static class SupplierPayables
{
    /// <summary>
    /// The payables record a movement settles — <c>{supplierId, amount, docNumber, note,
    /// operationId, at}</c> — only for a pay-out of a positive amount to a linked supplier (a
    /// free-text counterparty has no payables); null otherwise. The operation id is the movement's,
    /// so posting it twice counts once.
    /// </summary>
    public static JsonObject? PaymentFor(CashMovement mv, string note)
    {
        if (string.IsNullOrWhiteSpace(mv.SupplierId) || mv.Amount <= 0) return null;
        if (!mv.Type.Contains("out", StringComparison.OrdinalIgnoreCase)) return null;
        return new JsonObject
        {
            ["supplierId"] = mv.SupplierId,
            ["amount"] = mv.Amount,
            ["docNumber"] = string.IsNullOrWhiteSpace(mv.DocNumber) ? null : mv.DocNumber.Trim(),
            ["note"] = string.IsNullOrWhiteSpace(mv.Reason) ? note : note + " — " + mv.Reason.Trim(),
            ["operationId"] = mv.Id,
            ["at"] = mv.At,
        };
    }
}
