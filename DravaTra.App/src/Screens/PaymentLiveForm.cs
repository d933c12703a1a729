/*
 * Runs a form's parts against one sealed structure and replays only what changed. Begin clears the
 * parts and counts a build. Slot and Live register parts and run them at once, and Seal records
 * the structure they were built for. While Update is given an equal structure, it reruns every
 * unkeyed Live part and rebuilds a Slot part only when its key differs from the last one seen.
 * Otherwise Update returns false so the caller can rebuild from Begin.
 */
using System.Windows;

namespace DravaTra.App.Screens;

/// <summary>
/// A measured structure plus values that may change without invalidating it.
///
/// A key change may rebuild only its own child; the parent, row order, focused
/// field and panel geometry are untouched.
/// </summary>
internal sealed class PaymentLiveForm
{
    private readonly List<Part> _parts = [];
    private object? _structure;
    private bool _sealed;

    public int Builds { get; private set; }

    public int Updates { get; private set; }

    public int SlotBuilds { get; private set; }

    public int Parts => _parts.Count;

    public void Begin()
    {
        _parts.Clear();
        _structure = null;
        _sealed = false;
        Builds++;
    }

    public void Seal(object structure)
    {
        _structure = structure;
        _sealed = true;
    }

    public void Invalidate()
    {
        _parts.Clear();
        _structure = null;
        _sealed = false;
    }

    /// <summary>
    /// This is false before Seal and after Invalidate, so Update refuses to run until a full build
    /// has been sealed again.
    /// </summary>
    public bool Matches(object structure) => _sealed && Equals(_structure, structure);

    public void Slot<T>(Func<object?> key, Func<T> build, Action<T> place)
        where T : class
    {
        var part = new Part(key, () => place(build()));
        // Last is set before the first build, so the next Update skips this part unless the key
        // has changed since.
        part.Last = key();
        part.Apply();
        SlotBuilds++;
        _parts.Add(part);
    }

    public void Live(Action update)
    {
        update();
        _parts.Add(new Part(null, update));
    }

    public bool Update(object structure)
    {
        if (!Matches(structure))
        {
            return false;
        }

        Updates++;
        // Iterates a copy, so an apply that adds parts through Slot or Live does not break the
        // loop; parts added this way are not run in this pass.
        foreach (var part in _parts.ToArray())
        {
            if (part.Key is null)
            {
                part.Apply();
                continue;
            }

            var key = part.Key();
            // Uses object.Equals, so a LiveKey compares by its items: LiveKey.Of("EUR", 2) equals
            // a new LiveKey.Of("EUR", 2), and the slot is not rebuilt.
            if (Equals(key, part.Last))
            {
                continue;
            }

            part.Last = key;
            part.Apply();
            SlotBuilds++;
        }

        return true;
    }

    private sealed class Part(Func<object?>? key, Action apply)
    {
        public Func<object?>? Key { get; } = key;

        public object? Last { get; set; }

        public void Apply() => apply();
    }
}
