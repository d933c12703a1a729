namespace DravaTra.Service.QuickMenu;

/// <summary>How a write of the quick menu ended.</summary>
public enum QuickMenuSaveKind
{
    /// <summary>Written; the settings have a new revision.</summary>
    Saved,
    /// <summary>No location or no settings file to write into.</summary>
    NoKey,
    /// <summary>The edit refused itself (a full tab, too many tiles).</summary>
    Refused,
    /// <summary>No connection: nothing was written.</summary>
    Offline,
    /// <summary>The person may not change the location's settings.</summary>
    NoRights,
    /// <summary>The settings could not be read or written.</summary>
    Error,
}
