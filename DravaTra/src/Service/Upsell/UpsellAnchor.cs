namespace DravaTra.Service.Upsell;

/// <summary>The ticket item the suggestions were made for (and its line, when one line is meant).</summary>
public sealed record UpsellAnchor(string ItemId, string? LineId);
