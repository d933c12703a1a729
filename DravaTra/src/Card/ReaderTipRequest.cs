namespace DravaTra.Card;

/// <summary>Whether the card reader asks the guest for a tip during the charge.</summary>
public static class ReaderTipRequest
{
    /// <summary>The reader asks for no tip: the charge is exactly the amount.</summary>
    public const string Off = "off";
}
