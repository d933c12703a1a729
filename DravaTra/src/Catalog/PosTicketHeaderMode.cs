namespace DravaTra.Catalog;

/// <summary>The ticket header: the full older header, the web-style header or its compact form.</summary>
public enum PosTicketHeaderMode
{
    Legacy,
    Web,
    Compact,
}
