namespace DravaTra.Controller;

/// <summary>The guest attached to the ticket: phone and name as typed or picked.</summary>
public sealed record PosTicketCustomer(string Phone, string Name)
{
    /// <summary>The phone's digits only (the key the guest is found by).</summary>
    public string Digits => new([.. Phone.Where(char.IsAsciiDigit)]);
}
