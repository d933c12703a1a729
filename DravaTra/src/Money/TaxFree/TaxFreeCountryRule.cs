namespace DravaTra.Money.TaxFree;

/// <summary>
/// A country's tax-free rule: the legal source, whether the figures were checked, the minimum purchase (with or
/// without VAT), the operators offered, whether the name must be in Latin letters, whether excise goods are
/// left out, and the passports that give no right to a refund.
/// </summary>
public sealed record TaxFreeCountryRule(string Country, string Source, bool Verified, decimal? MinTotal, bool MinIncludesVat,
    IReadOnlyList<string> Operators, bool LatinName = false, bool ExcludeExcise = false, IReadOnlyList<string>? BlockedPassports = null);
