namespace DravaTra.Money;

/// <summary>The period chips of the shift history; <see cref="Recent"/> is the latest shifts without a date range.</summary>
public enum ShiftHistoryPeriod
{
    Recent,
    Today,
    Yesterday,
    Week,
    LastWeek,
    Month,
}
