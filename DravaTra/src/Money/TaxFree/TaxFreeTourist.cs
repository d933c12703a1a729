namespace DravaTra.Money.TaxFree;

/// <summary>The tourist a tax-free form is issued to: name as in the passport, passport number, the passport's and the residence country (ISO alpha-2).</summary>
public sealed record TaxFreeTourist(string Name, string Passport, string PassportCountry, string ResidenceCountry);
