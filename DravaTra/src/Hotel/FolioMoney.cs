namespace DravaTra.Hotel;

/// <summary>Money on a hotel folio.</summary>
public static class FolioMoney
{
    /// <summary>What the guest still owes: charges less payments; negative when overpaid.</summary>
    public static double Balance(PosFolio folio) => folio.Balance;
}
