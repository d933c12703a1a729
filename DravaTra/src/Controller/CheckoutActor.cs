namespace DravaTra.Controller;

/// <summary>Who takes the payment: the PIN operator (with their ticket), else the signed-in staff member.</summary>
public sealed record CheckoutActor(string Sub, string? Name, string? Role, string? Ticket);
