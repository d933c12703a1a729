namespace DravaTra.Scan;

/// <summary>The sound a scan makes: added, informational, refused, or the register failed.</summary>
public enum ScanTone
{
    Success,
    Neutral,
    Error,
    Fault,
}
