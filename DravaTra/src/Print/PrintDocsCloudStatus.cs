namespace DravaTra.Print;

/// <summary>Whether a location's document edits have reached the cloud.</summary>
public enum PrintDocsCloudStatus
{
    /// <summary>Nothing waits on this register.</summary>
    Clean,
    /// <summary>Edits wait for the next attempt.</summary>
    Pending,
    /// <summary>Edits clash with another device's and wait for a decision.</summary>
    Conflict,
}

/// <summary>The notice the document settings show about the cloud copy.</summary>
public enum PrintDocsCloudState
{
    Pending,
    Conflict,
}
