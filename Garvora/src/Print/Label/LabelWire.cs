namespace Garvora.Print.Label;

/// <summary>The wire names of label settings values, as stored and sent to the bridge.</summary>
public static class LabelWire
{
    public static string Wire(Symbology s) => s switch
    {
        Symbology.Code128 => "code128",
        Symbology.Ean13 => "ean13",
        Symbology.Ean8 => "ean8",
        Symbology.UpcA => "upca",
        _ => "auto",
    };
}
