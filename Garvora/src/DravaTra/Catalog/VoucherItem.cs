namespace DravaTra.Catalog;

/// <summary>Строка чека сертификата: название, количество и сумма строки.</summary>
public sealed record VoucherItem(string Name, double Quantity, double Total);
