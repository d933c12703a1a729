using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Auth.Storage;

/// <summary>One multi-step operation as far as it got: id, the last step done, its data, and when (Unix ms).</summary>
public sealed record SagaRecord(string Id, string Step, JsonObject Data, long UpdatedAtMs)
{
    /// <summary>The step that closes a saga.</summary>
    public const string Done = "done";
}

/// <summary>
/// Multi-step operations (a sale, a refund: fiscal receipt, card, cloud record) written down after
/// every step, one JSON file each, so an operation cut short by a crash or power loss is found again
/// and finished at the next start. Files are written whole or not at all; a file that cannot be read
/// is moved aside (<c>.bad</c>) rather than blocking the others.
/// </summary>
public sealed class SagaStore
{
    private readonly string _dir;
    private readonly Func<long> _now;
    private readonly object _gate = new();

    public SagaStore(string dir, Func<long>? clock = null)
    {
        _dir = dir;
        _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        Directory.CreateDirectory(dir);
    }

    /// <summary>Writes the saga's step; a finished saga (<see cref="SagaRecord.Done"/>) is removed.</summary>
    public void Save(string id, string step, JsonObject data)
    {
        var path = PathOf(id);
        lock (_gate)
        {
            if (step == SagaRecord.Done)
            {
                File.Delete(path);
                return;
            }
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(new SagaRecord(id, step, data, _now())));
            File.Move(path + ".tmp", path, true);
        }
    }

    public SagaRecord? Load(string id)
    {
        lock (_gate) return Read(PathOf(id));
    }

    /// <summary>Sagas not finished, oldest first: what the start resumes.</summary>
    public IReadOnlyList<SagaRecord> Pending()
    {
        lock (_gate)
            return Directory.EnumerateFiles(_dir, "*.json").Select(Read).OfType<SagaRecord>().OrderBy(r => r.UpdatedAtMs).ToList();
    }

    private SagaRecord? Read(string path)
    {
        if (!File.Exists(path)) return null;
        try { return JsonSerializer.Deserialize<SagaRecord>(File.ReadAllText(path)) ?? throw new JsonException("empty"); }
        catch (JsonException)
        {
            File.Move(path, path + ".bad", true);
            return null;
        }
    }

    private string PathOf(string id)
    {
        if (id.Length == 0 || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("..")) throw new ArgumentException("bad saga id", nameof(id));
        return Path.Combine(_dir, id + ".json");
    }
}
