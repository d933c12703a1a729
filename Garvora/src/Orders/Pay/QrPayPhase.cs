namespace Garvora.Orders.Pay;

/// <summary>Where a pay-by-QR order stands: nothing paid online yet, partly paid, or covered in full.</summary>
public enum QrPayPhase { Waiting, Partial, Covered }
