namespace DravaTra.Money;

/// <summary>An online payment link for an order, shown as a QR.</summary>
public sealed record QrPayLink(string Url);
