namespace DravaTra.Service.LabelPrint;

/// <summary>What a block of a label face is.</summary>
public enum LabelBlockKind { Offer, Name, Price, Code, Barcode, Ean, Qr, Date, Footer }

/// <summary>
/// One block of a label face, top to bottom: its text and size (the font height in mm; for a barcode its bar height,
/// for a QR its side), bold, the human-readable text under bars (<see cref="Hri"/>), and for the price the old price,
/// the price per unit and a promo mark.
/// </summary>
public sealed record LabelBlock(LabelBlockKind Kind, string Text, double FontMm, bool Bold = false, bool Hri = false,
    string? Old = null, string? Per = null, bool Mark = false);
