namespace DravaTra.Design.Write;

/// <summary>How a design write ended.</summary>
public enum PosDesignSaveKind
{
    /// <summary>Written to the cloud.</summary>
    Saved,
    /// <summary>The cloud could not be reached; the draft is kept on the register and goes later.</summary>
    SavedLocal,
    /// <summary>The write did not reach the cloud (the writer's own answer, before the outbox keeps the draft).</summary>
    SaveFailed,
    /// <summary>The workspace changed in the cloud since the edit began.</summary>
    Conflict,
    /// <summary>The cloud's version was taken; the draft is dropped.</summary>
    Discarded,
    /// <summary>An op no longer applies to the cloud's version, or the workspace limit is reached (<c>limit</c>).</summary>
    Rejected,
    /// <summary>The location has no settings file.</summary>
    NoFile,
    /// <summary>The account may not write the settings.</summary>
    Denied,
    /// <summary>This storage takes no writes.</summary>
    Refused,
    /// <summary>Kept only, not written.</summary>
    Deferred,
    /// <summary>Held by the write gate while design mode is open; kept for later.</summary>
    Guarded,
    /// <summary>The draft needs a person (a conflict or a rejection) before it can go.</summary>
    NeedsPerson,
    /// <summary>No device profile may be added: the location holds as many workspaces as it may.</summary>
    Limit,
    /// <summary>Nothing to write: no draft is waiting.</summary>
    Absent,
    /// <summary>The write failed for another reason.</summary>
    Failed,
    /// <summary>The write could not even be attempted.</summary>
    Failure,
}
