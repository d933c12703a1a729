namespace DravaTra.Money;

/// <summary>The PIN pad: the open request (null when hidden), the digits typed, busy while checking, and the last error.</summary>
public sealed record PinPadUiState(PinPadRequest? Request, string Value)
{
    public bool Busy { get; init; }
    public string? Error { get; init; }
}
