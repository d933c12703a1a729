namespace DravaTra.Design.Session;

/// <summary>How a design session ends: saved, kept as a local draft (apply), cancelled, closed, or put off for now.</summary>
public enum PosDesignExitKind
{
    Save,
    Apply,
    Cancel,
    Close,
    DeferForNow,
}
