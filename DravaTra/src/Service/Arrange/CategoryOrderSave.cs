namespace DravaTra.Service.Arrange;

/// <summary>How a flush of category-order edits to the location's settings ended.</summary>
public enum CategoryOrderSaveKind
{
    /// <summary>Written; <see cref="CategoryOrderSave.Rev"/> is the new revision.</summary>
    Saved,
    /// <summary>The settings already had this order.</summary>
    Unchanged,
    /// <summary>The location has no settings file to write into.</summary>
    NoFile,
    /// <summary>The person may not change the location's settings.</summary>
    NoRights,
    /// <summary>Not sent (no connection): the edits stay on this register.</summary>
    Local,
    /// <summary>The write failed.</summary>
    Error,
}

/// <summary>The result of a category-order flush: its kind, the settings revision and the failure text.</summary>
public sealed record CategoryOrderSave(CategoryOrderSaveKind Kind, int? Rev, string? Error)
{
    /// <summary>The settings hold the edits now (saved or already there): the edits sent may be dropped.</summary>
    public bool Done => Kind is CategoryOrderSaveKind.Saved or CategoryOrderSaveKind.Unchanged;
}
