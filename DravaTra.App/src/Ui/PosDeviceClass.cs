using System.Runtime.InteropServices;
using System.Windows;
using DravaTra.Catalog;

namespace DravaTra.App.Ui;

/// <summary>Environment-driven layout selection: the form factor from the primary screen's
/// shorter side and touch capability, with an optional explicit touch override.</summary>
internal static class PosDeviceClass {
    /// <summary>
    /// SM_DIGITIZER index; the NID_* values below are its bit flags.
    /// </summary>
    private const int SmDigitizer = 94;
    private const int NidIntegratedTouch = 1;
    private const int NidExternalTouch = 2;
    private const int NidReady = 0x80;

    [DllImport("user32.dll", SetLastError = false)]
    private static extern int GetSystemMetrics(int index);

    /// <summary>
    /// SystemParameters reports device-independent units, so the shorter side is measured in those
    /// and truncated to int. An explicit override replaces detection.
    /// </summary>
    public static PosFormFactor Detect(bool? touchOverride = null) =>
        PosFormFactors.Of((int)Math.Min(SystemParameters.PrimaryScreenWidth,
                                        SystemParameters.PrimaryScreenHeight),
                          touchOverride ?? HasTouch());

    /// <summary>True when a ready touch digitizer, integrated or external, is present.</summary>
    public static bool HasTouch() {
        try {
            // Digitizer capability and READY state only. Integrated is the device's own panel;
            // External still counts.
            var d = GetSystemMetrics(SmDigitizer);
            // Both the ready bit and a touch kind are required: 0x81 is true, while 0x01 or 0x80
            // alone is false.
            return (d & NidReady) != 0 && (d & (NidIntegratedTouch | NidExternalTouch)) != 0;
        } catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) {
            return false; // no stock Windows lacks user32.dll; defensive only
        }
    }
    public static bool TouchInput(bool? touchOverride = null) =>
        PosFormFactors.TouchInput(touchOverride, HasTouch);
}
