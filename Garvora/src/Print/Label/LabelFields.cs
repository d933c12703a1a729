namespace Garvora.Print.Label;

/// <summary>Which fields a product label prints; each one is switched on and off in the label settings.</summary>
public sealed record LabelFields(
    bool Name = true,
    bool Price = true,
    bool Barcode = true,
    bool BarcodeText = true,
    bool Qr = false,
    bool Unit = true,
    bool Category = false,
    bool Storage = false,
    bool Expiry = false,
    bool PackedDate = false,
    bool Supplier = false);
