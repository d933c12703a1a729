namespace DravaTra.Service.School;

/// <summary>How a school payment is taken: <c>cash</c>, <c>card</c> or <c>split</c> (the cash part given, the rest by card).</summary>
public sealed record SchoolPosTender(string Kind, long CashMinor);
