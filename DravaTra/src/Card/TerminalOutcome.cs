namespace DravaTra.Card;

/// <summary>
/// One terminal call through the bridge: <paramref name="Ok"/> with the terminal's <paramref name="Value"/>, or a
/// failure with its <paramref name="Error"/>. <paramref name="NotSent"/> says the request surely never reached the
/// terminal (no bridge, refused before the device), so repeating it cannot take money twice.
/// </summary>
public sealed record TerminalOutcome<T>(bool Ok, bool NotSent, T? Value, string? Error);
