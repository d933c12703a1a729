namespace DravaTra.Host;

/// <summary>The wire names of <see cref="VoidDisposition"/> as the void request and the automation ids carry them.</summary>
public static class VoidDispositions
{
    public static string Wire(VoidDisposition d) => d == VoidDisposition.Waste ? "waste" : "return";
}
