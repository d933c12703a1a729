namespace Garvora.Core.Models;

/// <summary>Names of menu items and options by id (the menu-names file), used to name lines without the full menu.</summary>
public sealed class MenuNames
{
    public IReadOnlyDictionary<string, string> Items { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, string> Options { get; init; } = new Dictionary<string, string>();
}
