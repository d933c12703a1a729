namespace DravaTra.Design.Session;

/// <summary>The register's state when a design session opens: the ticket, a payment or busy device, the right to publish, an approval given.</summary>
public sealed record PosDesignEntryState(PosDesignTicketState Ticket, bool PaymentOpen, bool DeviceBusy, bool CanPublish, bool Approved);
