namespace Garvora.Scan.Windows.Hid;

/// <summary>Which keyboard bursts the HID receiver turns into scans.</summary>
public enum HidCaptureMode
{
    /// <summary>A fast burst ends a scan at Enter or Tab, or at a pause when no text field has focus.</summary>
    Auto,
    /// <summary>Only bursts ended by the scanner's Enter or Tab.</summary>
    Scanner,
    /// <summary>Nothing is captured; every key goes to the focused control.</summary>
    Off,
}
