using System.Text;

namespace DravaTra.Card;

/// <summary>
/// Journal documents as files <c>{name}.json</c> in one folder. A write goes to a temporary file first and then
/// replaces the old one, so a crash leaves the old or the new document, never half of one. Names are reduced
/// to safe file-name characters.
/// </summary>
public sealed class FileJournalStorage(string directory) : IJournalStorage
{
    public string? Read(string name)
    {
        var path = PathOf(name);
        return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
    }

    public void Write(string name, string text)
    {
        Directory.CreateDirectory(directory);
        var path = PathOf(name);
        var tmp = path + ".tmp";
        using (var f = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            f.Write(Encoding.UTF8.GetBytes(text));
            f.Flush(true);
        }
        File.Move(tmp, path, true);
    }

    public void Delete(string name) => File.Delete(PathOf(name));

    public void SetAside(string name)
    {
        var path = PathOf(name);
        if (File.Exists(path)) File.Move(path, $"{path}.corrupt-{DateTime.UtcNow:yyyyMMddHHmmss}", true);
    }

    private string PathOf(string name)
    {
        var safe = new string(name.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.' ? c : '_').ToArray());
        return Path.Combine(directory, (safe.Length == 0 ? "_" : safe) + ".json");
    }
}
