namespace DravaTra.Taking;

/// <summary>A line written off: the ticket line and its item, the name, the options and the quantity.</summary>
public sealed record PosWriteoffItem(string LineId, string ItemId, string ItemName, string? OptionsText, double Quantity);
