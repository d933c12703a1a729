namespace DravaTra.Service.School;

/// <summary>A refund to book: the family, the payment it goes against, the amount and the method (<c>cash</c>, <c>card</c>).</summary>
public sealed record SchoolPosRefundDraft(string AccountId, string AccountLabel, SchoolPosPaymentRef Payment, long AmountMinor, string Method);
