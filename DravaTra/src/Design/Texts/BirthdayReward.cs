namespace DravaTra.Design.Texts;

/// <summary>A birthday reward: a gift item (<see cref="ItemId"/>) or a percent off the ticket (<see cref="Percent"/>).</summary>
public sealed record BirthdayReward(string Kind, string? ItemId, double? Percent);
