namespace DravaTra.Service.Training;

/// <summary>Why training mode cannot be switched on now, or OK.</summary>
public enum PosTrainingBlocker
{
    OK,
    /// <summary>A payment is running.</summary>
    Paying,
    /// <summary>A saved order is open on the ticket.</summary>
    OpenOrder,
    /// <summary>The ticket holds unsent lines.</summary>
    TicketLines,
}
