using DravaTra.Controller;

namespace Garvora.Core.Cache;

/// <summary>
/// The cashier's remembered choices (order type and the like) for one scope. A shift close
/// forgets everything; a move to another location, workspace or operator starts a clean page;
/// a new shift forgets the previous shift's values. Each change is saved to the store.
/// </summary>
public sealed class PosChoiceMemoryBook
{
    private readonly IPosChoiceMemoryStore _store;
    private readonly object _lock = new();

    public PosChoiceMemoryBook(IPosChoiceMemoryStore store, PosChoiceScope scope)
    {
        _store = store;
        PosChoiceMemoryState? saved = null;
        try { saved = PosChoiceMemory.FromJson(store.Load()); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        State = saved is not null && saved.Scope == scope
            ? saved
            : new PosChoiceMemoryState(scope, null, new Dictionary<string, string>());
    }

    public PosChoiceMemoryState State { get; private set; }

    /// <summary>Applies a scope event; the scope moves and the values are cleared where the event says so.</summary>
    public void Apply(PosChoiceMemoryEvent ev)
    {
        lock (_lock)
        {
            var s = State;
            var empty = new Dictionary<string, string>();
            State = ev.Type switch
            {
                "shiftClose" => s with { ShiftId = null, Values = empty },
                "shiftOpen" when ev.Value != s.ShiftId => s with { ShiftId = ev.Value, Values = s.ShiftId is null ? s.Values : empty },
                "location" when ev.Value is { } l && l != s.Scope.LocationId => s with { Scope = s.Scope with { LocationId = l }, Values = empty },
                "workspace" when ev.Value != s.Scope.WorkspaceId => s with { Scope = s.Scope with { WorkspaceId = ev.Value }, Values = empty },
                "operator" when ev.Value != s.Scope.OperatorId => s with { Scope = s.Scope with { OperatorId = ev.Value }, Values = empty },
                _ => s,
            };
            if (!ReferenceEquals(s, State)) Save();
        }
    }

    /// <summary>Remembers the value picked for a choice.</summary>
    public void Remember(string id, string value)
    {
        lock (_lock)
        {
            if (State.Values.TryGetValue(id, out var had) && had == value) return;
            State = State with { Values = new Dictionary<string, string>(State.Values) { [id] = value } };
            Save();
        }
    }

    /// <summary>The remembered value for a new ticket, if it is still among the choices offered.</summary>
    public string? RecallForNewTicket(string id, IEnumerable<string> choices)
    {
        var v = State.Values.GetValueOrDefault(id);
        return v is not null && choices.Contains(v, StringComparer.Ordinal) ? v : null;
    }

    private void Save()
    {
        try { _store.Save(PosChoiceMemory.ToJson(State)); }
        catch (IOException) { /* the memory stays in this session only */ }
        catch (UnauthorizedAccessException) { }
    }
}
