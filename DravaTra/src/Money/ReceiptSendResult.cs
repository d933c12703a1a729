namespace DravaTra.Money;

/// <summary>A receipt send that went through: how many copies this contact has had, the masked address and the receipt link.</summary>
public sealed class ReceiptSendResult(int sent, string? toMasked, string? link)
{
    public int Sent { get; } = sent;
    public string? ToMasked { get; } = toMasked;
    public string? Link { get; } = link;
}
