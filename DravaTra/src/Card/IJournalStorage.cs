namespace DravaTra.Card;

/// <summary>
/// Small durable documents by name (one per location partition): a write replaces the whole document and is
/// on disk when it returns. Reads of a missing document give null; an unreadable one throws.
/// </summary>
public interface IJournalStorage
{
    string? Read(string name);

    void Write(string name, string text);

    void Delete(string name);

    /// <summary>Moves an unreadable document out of the way, keeping it for support.</summary>
    void SetAside(string name);
}
