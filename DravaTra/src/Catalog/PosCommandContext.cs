namespace DravaTra.Catalog;

/// <summary>
/// What the command palette knows about the screen now: the typed facts every screen gives (ticket, shift, checkout,
/// network), and named facts a screen's own handlers add with <see cref="With(string, bool)"/>.
/// </summary>
public sealed record PosCommandContext
{
    private IReadOnlyDictionary<string, double> _facts = new Dictionary<string, double>(StringComparer.Ordinal);

    public bool Taking { get; set; }
    public bool Checkout { get; set; }
    public bool ShiftOpen { get; set; }
    public bool ShiftBusy { get; set; }
    public bool CanHallAdmin { get; set; }
    public bool Online { get; set; }
    public bool CanSubmit { get; set; }
    public bool MoveLinesOption { get; set; }
    public bool DiscardOption { get; set; }
    public int HandoffCount { get; set; }
    public int OpenBillsCount { get; set; }
    public bool TipAfterOpen { get; set; }
    public bool FastCheckout { get; set; }

    /// <summary>The ticket has lines (new or sent).</summary>
    public bool HasLines { get; set; }

    /// <summary>The ticket adds to an order that exists.</summary>
    public bool HasOrder { get; set; }

    /// <summary>The order is live (not parked, not closed).</summary>
    public bool LiveOrder { get; set; }

    /// <summary>The ticket is a new one: no order yet, nothing on it.</summary>
    public bool NewTicket { get; set; }

    /// <summary>A copy with the named fact set (true/false).</summary>
    public PosCommandContext With(string key, bool value) => With(key, value ? 1d : 0d);

    /// <summary>A copy with the named fact set to a number (a count, a sum).</summary>
    public PosCommandContext With(string key, double value)
    {
        var facts = new Dictionary<string, double>(_facts, StringComparer.Ordinal) { [key] = value };
        return this with { _facts = facts };
    }

    /// <summary>Whether the fact is set at all.</summary>
    public bool Has(string key) => _facts.ContainsKey(key);

    /// <summary>The fact as a flag: set and not 0.</summary>
    public bool Flag(string key) => _facts.TryGetValue(key, out var v) && v != 0;

    /// <summary>The fact as a number; 0 when it is not set.</summary>
    public double Number(string key) => _facts.GetValueOrDefault(key);

    /// <summary>Whether any fact of a module is set (<c>sku</c> for <c>sku.screen</c>, <c>sku.target</c>, …).</summary>
    public bool HasModule(string prefix) => _facts.Keys.Any(k => k.StartsWith(prefix + ".", StringComparison.Ordinal));
}
