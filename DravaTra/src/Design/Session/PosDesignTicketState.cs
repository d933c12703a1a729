namespace DravaTra.Design.Session;

/// <summary>What the current ticket holds when design mode is asked for.</summary>
public enum PosDesignTicketState
{
    Empty,
    Open,
    HasNewLines,
}
