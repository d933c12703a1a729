namespace DravaTra.Money;

/// <summary>The pay-by-QR block of a printed pre-check: the link and its caption.</summary>
public sealed record PayQrLine(string Url, string Caption);
