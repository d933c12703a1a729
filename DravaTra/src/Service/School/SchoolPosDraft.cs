namespace DravaTra.Service.School;

/// <summary>A payment to book: the family, the invoice (null: an advance to the balance), the amount and the tender.</summary>
public sealed record SchoolPosDraft(string AccountId, string AccountLabel, SchoolPosInvoiceRef? Invoice, long AmountMinor, SchoolPosTender Tender);
