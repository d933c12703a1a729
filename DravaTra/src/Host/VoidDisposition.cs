namespace DravaTra.Host;

/// <summary>What happens to a voided line that was already made: written off as waste, or returned to stock.</summary>
public enum VoidDisposition
{
    Waste,
    Return,
}
