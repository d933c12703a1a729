namespace DravaTra.Money;

public abstract record PinPadRequest
{
    public sealed record Approve : PinPadRequest;
    public sealed record BarcodeBind : PinPadRequest;
    public sealed record ItemEdit : PinPadRequest;
    public sealed record Lock : PinPadRequest;
    public sealed record MenuPeriod : PinPadRequest;
    public sealed record Switch : PinPadRequest;
}
