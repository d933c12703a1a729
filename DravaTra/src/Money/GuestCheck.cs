namespace DravaTra.Money;

/// <summary>Ids of guest and split parts of a bill.</summary>
public static class GuestCheck
{
    /// <summary>A new part id; income rows and a confirmation after a crash are deduplicated on it.</summary>
    public static string NewPartId() => "part-" + Guid.NewGuid().ToString("N");
}
