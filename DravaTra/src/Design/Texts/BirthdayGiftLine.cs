namespace DravaTra.Design.Texts;

/// <summary>A ticket line that could take a birthday gift: its id, item, quantity, gross total, whether it already has a discount, and whether it is the gift itself.</summary>
public sealed record BirthdayGiftLine(string LineId, string ItemId, double Quantity, double GrossTotal, bool Discounted, bool IsGift);
