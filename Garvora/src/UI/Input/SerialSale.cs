namespace Garvora.UI.Input;

/// <summary>The receipt a serial number was sold on: id, number (null when it has none) and issue time as the cloud writes it.</summary>
public sealed record SerialSaleReceipt(string Id, long? Number, string? IssuedAt);

/// <summary>An earlier sale of the same serial number that was not returned.</summary>
public sealed record SerialSale(string Serial, SerialSaleReceipt Receipt);
