using DravaTra.Print;

namespace Garvora.UI.Automation;

/// <summary>
/// A level that holds its own settings for a document (a workspace, or a station —
/// <see cref="Here"/> when it is this till): the level, its id and name, and the key of the reset.
/// </summary>
public sealed record OwnLevel(PrintDocLevel Level, string Id, string Name, string Key, bool Here);
