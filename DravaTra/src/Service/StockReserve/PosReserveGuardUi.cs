namespace DravaTra.Service.StockReserve;

/// <summary>How the reserve guard talks to the cashier: a question (title, text, yes, no → yes?) and a notice (title, text).</summary>
public sealed record PosReserveGuardUi(Func<string, string, string, string, Task<bool>> Confirm, Func<string, string, Task> Alert);
