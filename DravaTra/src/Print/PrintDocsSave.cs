namespace DravaTra.Print;

/// <summary>How saving document settings ended.</summary>
public enum PrintDocsSaveKind
{
    Saved,
    /// <summary>Another device changed the same setting since it was edited here.</summary>
    Conflict,
    /// <summary>No owner is signed in, so there is no file to write.</summary>
    NoOwner,
    /// <summary>No location, or an edit that is not one.</summary>
    NoSession,
    /// <summary>The cloud could not be reached; the edit waits on this register.</summary>
    Failed,
}

/// <summary>A save's answer: the kind, a detail for the log, and the view file text that was written (null when nothing was).</summary>
public sealed record PrintDocsSave(PrintDocsSaveKind Kind, string? Detail, string? Text);
