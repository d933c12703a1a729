namespace Garvora.Device;

/// <summary>
/// A value screens watch: setting a different value raises <see cref="Changed"/> with it;
/// <see cref="Raise"/> sets and notifies even when the value is equal (one-shot results).
/// </summary>
public sealed class StateCell<T>(T value)
{
    private T _value = value;

    public StateCell() : this(default!) { }

    public event Action<T>? Changed;

    public T Value
    {
        get => _value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            Changed?.Invoke(value);
        }
    }

    /// <summary>Replaces the value with <paramref name="change"/> of the current one (watchers hear a different result).</summary>
    public void Update(Func<T, T> change)
    {
        lock (_gate) Value = change(_value);
    }

    private readonly object _gate = new();

    /// <summary>Sets the value and notifies watchers whether or not it differs.</summary>
    public void Raise(T value)
    {
        _value = value;
        Changed?.Invoke(value);
    }
}
