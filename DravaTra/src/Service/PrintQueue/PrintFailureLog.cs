namespace DravaTra.Service.PrintQueue;

/// <summary>
/// The papers of this session that did not print, newest first, one entry per op id (a repeat failure counts one more
/// attempt). A later success or a dismiss takes the entry off. <see cref="Changed"/> fires after every change, on the
/// thread that made it.
/// </summary>
public sealed class PrintFailureLog
{
    /// <summary>The list keeps at most this many entries; the oldest fall off.</summary>
    public const int Capacity = 50;

    private readonly object _gate = new();
    private List<PrintFailure> _items = [];

    public event Action? Changed;

    public IReadOnlyList<PrintFailure> Items { get { lock (_gate) return _items; } }

    public int Count => Items.Count;

    /// <summary>The entry of the op id; null when none.</summary>
    public PrintFailure? Find(string opId) => Items.FirstOrDefault(f => f.OpId == opId);

    /// <summary>Notes a failure; an op id already listed goes to the top with its attempts added up.</summary>
    public void Record(PrintFailure failure)
    {
        lock (_gate)
        {
            var prior = _items.FirstOrDefault(f => f.OpId == failure.OpId);
            var entry = prior is null ? failure : failure with { Attempts = prior.Attempts + failure.Attempts };
            _items = [entry, .. _items.Where(f => f.OpId != failure.OpId).Take(Capacity - 1)];
        }
        Changed?.Invoke();
    }

    /// <summary>Takes the op id off the list (printed after all, or dismissed by the cashier).</summary>
    public void Dismiss(string opId)
    {
        lock (_gate)
        {
            if (_items.All(f => f.OpId != opId)) return;
            _items = [.. _items.Where(f => f.OpId != opId)];
        }
        Changed?.Invoke();
    }
}
