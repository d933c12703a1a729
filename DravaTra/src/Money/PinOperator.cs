using System.Text.Json.Nodes;

namespace DravaTra.Money;

/// <summary>The employee a PIN or badge check established as the till's operator.</summary>
public sealed class PinOperator
{
    public string Sub { get; init; } = "";
    public string? Name { get; init; }
    /// <summary>Role id (owner, manager, cashier, ...).</summary>
    public string? Role { get; init; }
    /// <summary>The employee's own POS permission overrides from the staff file (flag name → value); null when none.</summary>
    public JsonObject? Pos { get; init; }
    /// <summary>Session ticket issued by the check, carried on audits and approvals.</summary>
    public string? Ticket { get; init; }
    /// <summary>The locations the employee may work at.</summary>
    public OperatorAccess Access { get; init; } = OperatorAccess.Everywhere;
}

/// <summary>Where an employee may work: the listed locations, or everywhere when none are listed.</summary>
public sealed record OperatorAccess(IReadOnlyList<string> Locations)
{
    public static OperatorAccess Everywhere { get; } = new([]);

    public bool Permits(string? locationId) =>
        Locations.Count == 0 || locationId is not null && Locations.Contains(locationId, StringComparer.Ordinal);

    /// <summary>The employee may work only at the listed locations.</summary>
    public bool Restricted => Locations.Count > 0;

    /// <summary>The items whose location id (<paramref name="idOf"/>) the employee may work at, in their order.</summary>
    public IReadOnlyList<T> Filter<T>(IEnumerable<T> items, Func<T, string?> idOf) => items.Where(i => Permits(idOf(i))).ToList();
}
