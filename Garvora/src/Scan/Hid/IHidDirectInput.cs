namespace Garvora.Scan.Hid;

/// <summary>A sheet that takes HID scans itself (PIN pad, badge fields) instead of the general scan routing.</summary>
public interface IHidDirectInput
{
    /// <summary>Handles the scan; true when it was used.</summary>
    bool OnHidScan(ScanEvent scan);
}
