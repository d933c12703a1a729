namespace DravaTra.Service.School;

/// <summary>An open invoice of a family: its number and period, what is left to pay (minor units), whether it is
/// overdue, and its kind (<c>tuition</c>, <c>topup</c>, ...).</summary>
public sealed record SchoolPosInvoice(string Id, string Number, string? Period, long RemainingMinor, bool Overdue, string Kind)
{
    /// <summary>What a payment names of the invoice.</summary>
    public SchoolPosInvoiceRef Ref => new(Id, Number, Kind);
}

/// <summary>The invoice a payment goes to.</summary>
public sealed record SchoolPosInvoiceRef(string Id, string Number, string Kind);
