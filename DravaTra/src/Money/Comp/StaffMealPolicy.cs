namespace DravaTra.Money.Comp;

/// <summary>The location's daily staff meal norm per employee: times a day and menu value a day (0 = no limit).</summary>
public sealed record StaffMealPolicy(int PerDayCount, double PerDayAmount)
{
    public static StaffMealPolicy None { get; } = new(0, 0);

    /// <summary>Either limit is set.</summary>
    public bool IsSet => PerDayCount > 0 || PerDayAmount > 0;
}
