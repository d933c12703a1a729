namespace Garvora.Scan.Windows.Camera;

/// <summary>What the camera looks for.</summary>
public enum CameraScanMode
{
    Barcode,
    QrCode,
}
