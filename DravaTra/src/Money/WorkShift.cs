namespace DravaTra.Money;

/// <summary>A scheduled work shift of an employee (staff schedule): its day, planned times and the cash tips declared for it.</summary>
public sealed record WorkShift
{
    public string Id { get; init; } = "";
    public string? LocationId { get; init; }
    public string? EmployeeSub { get; init; }
    /// <summary>"yyyy-MM-dd".</summary>
    public string Date { get; init; } = "";
    /// <summary>"HH:mm".</summary>
    public string? PlannedStart { get; init; }
    public string? PlannedEnd { get; init; }
    /// <summary>ISO time the employee clocked in; null before the shift started.</summary>
    public string? StartedAt { get; init; }
    public long DeclaredCashMinor { get; init; }

    /// <summary>A shift from the staff API's JSON.</summary>
    public static WorkShift? Of(System.Text.Json.Nodes.JsonNode? n) => n?["id"]?.ToString() is { Length: > 0 } id
        ? new WorkShift
        {
            Id = id,
            LocationId = n["locationId"]?.ToString(),
            EmployeeSub = n["sub"]?.ToString(),
            Date = n["date"]?.ToString() ?? "",
            PlannedStart = n["plannedStart"]?.ToString(),
            PlannedEnd = n["plannedEnd"]?.ToString(),
            StartedAt = n["startedAt"]?.ToString(),
            DeclaredCashMinor = n["declaredCashMinor"] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue<long>(out var m) ? m : 0,
        }
        : null;
}
