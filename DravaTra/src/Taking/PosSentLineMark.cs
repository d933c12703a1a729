namespace DravaTra.Taking;

/// <summary>How a sent line shows on the ticket: as any line, or locked (its quantity and removal go through a void).</summary>
public enum PosSentLineMark
{
    None,
    Locked,
}
