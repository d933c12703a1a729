namespace DravaTra.Service.Keypad;

/// <summary>A key (or keypad macro) bound to an action of the taking screen, with the action's argument (a dish, a category, a percent).</summary>
public sealed record KeypadBinding(string Id, KeypadTrigger Trigger, string ActionId, string? ActionArg);
