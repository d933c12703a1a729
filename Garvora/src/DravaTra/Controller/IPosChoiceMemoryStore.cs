namespace DravaTra.Controller;

/// <summary>Where the choice memory's JSON lives (the register prefs). Load may throw an I/O error.</summary>
public interface IPosChoiceMemoryStore
{
    /// <summary>The saved JSON; null or empty when nothing is saved.</summary>
    string? Load();

    void Save(string json);
}
