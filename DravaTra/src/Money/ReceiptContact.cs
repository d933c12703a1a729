namespace DravaTra.Money;

/// <summary>A checked receipt contact: an e-mail address (lower case) or a phone in E.164.</summary>
public sealed record ReceiptContact(ReceiptContactKind Kind, string Value);
