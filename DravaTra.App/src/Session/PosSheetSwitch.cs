namespace DravaTra.App.Session;

/// <summary>
/// Sheet print switch: one process-wide bool read by the sheet print surfaces.
/// </summary>
public static class PosSheetSwitch
{
    /// <summary>True while sheet print is live; settable only within the assembly.</summary>
    public static bool On { get; internal set; }
}
