using System.Text.Json;

namespace DravaTra.Service.Training;

/// <summary>
/// Training mode of the register, one state per account and location, kept in <c>training-mode.json</c> in the
/// account's data folder so a restart does not drop a register back into real sales unnoticed. While it is on, the
/// checkout takes a sale as a training sale: it is counted here (<see cref="RecordSale"/>) and goes to no real journal,
/// fiscal register or cloud. <see cref="Changed"/> fires after every switch and every counted sale.
/// </summary>
public sealed class PosTrainingMode
{
    private const string FileName = "training-mode.json";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly object _gate = new();
    private string? _dir;
    private string? _location;
    private Dictionary<string, PosTrainingState> _states = new(StringComparer.Ordinal);

    /// <summary>The register's one training mode, shared by every screen.</summary>
    public static PosTrainingMode Current { get; } = new();

    public event Action? Changed;

    /// <summary>The training session of the bound location; null while training is off.</summary>
    public PosTrainingState? State { get { lock (_gate) return _location is null ? null : _states.GetValueOrDefault(_location); } }

    public bool Active => State is not null;

    /// <summary>Points the mode at an account's data folder and a location; the stored states are read on a folder change.</summary>
    public void Bind(string? dataDir, string? locationId)
    {
        bool changed;
        lock (_gate)
        {
            var before = _location is null ? null : _states.GetValueOrDefault(_location);
            if (dataDir != _dir)
            {
                _dir = dataDir;
                _states = Load(dataDir);
            }
            _location = locationId;
            changed = before != (locationId is null ? null : _states.GetValueOrDefault(locationId));
        }
        if (changed) Changed?.Invoke();
    }

    /// <summary>Switches training on for the bound location. False (and no audit) when it is already on or no location is bound.</summary>
    public bool Enable(PosTrainingBy? by, Action audit)
    {
        lock (_gate)
        {
            if (_location is null || _states.ContainsKey(_location)) return false;
            _states[_location] = new PosTrainingState(_location, DateTimeOffset.UtcNow, by, 0, 0);
            Save();
        }
        audit();
        Changed?.Invoke();
        return true;
    }

    /// <summary>Switches training off; the audit gets the session that ends (its sales summary). Null when it was off.</summary>
    public PosTrainingState? Disable(Action<PosTrainingState> audit)
    {
        PosTrainingState? state;
        lock (_gate)
        {
            if (_location is null || !_states.Remove(_location, out state)) return null;
            Save();
        }
        audit(state);
        Changed?.Invoke();
        return state;
    }

    /// <summary>Counts a sale taken in training; false when training is off (the sale is a real one).</summary>
    public bool RecordSale(double total)
    {
        lock (_gate)
        {
            if (_location is null || !_states.TryGetValue(_location, out var s)) return false;
            _states[_location] = s with { Sales = s.Sales + 1, Total = s.Total + total };
            Save();
        }
        Changed?.Invoke();
        return true;
    }

    private static Dictionary<string, PosTrainingState> Load(string? dir)
    {
        var path = dir is null ? null : Path.Combine(dir, FileName);
        try
        {
            if (path is not null && File.Exists(path) &&
                JsonSerializer.Deserialize<Dictionary<string, PosTrainingState>>(File.ReadAllText(path), Json) is { } read)
                return new Dictionary<string, PosTrainingState>(read, StringComparer.Ordinal);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { }
        return new Dictionary<string, PosTrainingState>(StringComparer.Ordinal);
    }

    private void Save()
    {
        if (_dir is null) return;
        try
        {
            Directory.CreateDirectory(_dir);
            var tmp = Path.Combine(_dir, FileName + ".tmp");
            File.WriteAllText(tmp, JsonSerializer.Serialize(_states, Json));
            File.Move(tmp, Path.Combine(_dir, FileName), true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}

/// <summary>A training session: where and since when it runs, who switched it on, and the training sales taken.</summary>
public sealed record PosTrainingState(string LocationId, DateTimeOffset Since, PosTrainingBy? By, int Sales, double Total);
