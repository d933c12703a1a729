namespace DravaTra.OrderKitchen;

/// <summary>One choice of a combo already in the order: the slot and the item picked for it.</summary>
public sealed record OrderComboSelection(string SlotId, string ItemId);
