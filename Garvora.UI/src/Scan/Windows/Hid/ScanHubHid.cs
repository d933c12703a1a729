using System.Windows;

namespace Garvora.Scan.Windows.Hid;

/// <summary>Connecting a scan hub to a WPF window.</summary>
public static class ScanHubHid
{
    /// <summary>Starts reading keyboard-wedge scanners typed inside <paramref name="root"/> into the hub.</summary>
    public static WpfHidScanReceiver AttachHid(this ScanHub hub, UIElement root) => new(hub, root);
}
