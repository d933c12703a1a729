using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Staff;
using Garvora.Core.Support;
using Garvora.Orders.Data;

namespace DravaTra.Money;

/// <summary>An employee's request to move a scheduled shift: the schedule, time checks and the request through the staff API.</summary>
public static class ShiftChange
{
    /// <summary>A failure without its own text (network error, unknown code); the caller shows the generic error.</summary>
    public const ShiftChangeFailure Unknown = (ShiftChangeFailure)(-1);

    /// <summary>How many days ahead the schedule is read.</summary>
    public const int Days = 14;

    /// <summary>Whose shifts these are when the PIN operator is not the signed-in person; null for one's own.</summary>
    public static string? SubjectOf(string? operatorSub, string? meSub) =>
        !string.IsNullOrWhiteSpace(operatorSub) && operatorSub != meSub ? operatorSub : null;

    public static string NewIdempotencyKey() => "shift-change-" + Guid.NewGuid().ToString("N");

    /// <summary>The employee's coming shifts from <paramref name="today"/> (<c>GET staff/schedule</c>), earliest first.</summary>
    public static async Task<IReadOnlyList<WorkShift>> FindShiftsAsync(StaffApi api, string locationId, string sub, DateOnly today, CancellationToken ct)
    {
        var from = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var reply = await api.GetAsync($"staff/schedule?locationId={Uri.EscapeDataString(locationId)}&sub={Uri.EscapeDataString(sub)}&from={from}&days={Days}", ct)
            .ConfigureAwait(false);
        return (reply as JsonArray ?? reply?["shifts"] as JsonArray ?? []).Select(WorkShift.Of).OfType<WorkShift>()
            .Where(s => string.CompareOrdinal(s.Date, from) >= 0)
            .OrderBy(s => s.Date, StringComparer.Ordinal).ThenBy(s => s.PlannedStart, StringComparer.Ordinal).ToList();
    }

    /// <summary>"9:5", "0930", "9.30" → "09:05", "09:30"; text that is no time is returned trimmed (and fails <see cref="Check"/>).</summary>
    public static string NormalizeTime(string? text)
    {
        var t = (text ?? "").Trim().Replace('.', ':');
        if (!t.Contains(':') && t.Length is 3 or 4 && t.All(char.IsAsciiDigit)) t = t[..^2] + ":" + t[^2..];
        var parts = t.Split(':');
        return parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var h)
            && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var m) && h is >= 0 and < 24 && m is >= 0 and < 60
            ? $"{h:00}:{m:00}" : t;
    }

    /// <summary>What is wrong with the new times before sending: not times, not later end, unchanged, or the shift already started.</summary>
    public static ShiftChangeFailure? Check(WorkShift w, string start, string end)
    {
        if (!TimeOnly.TryParseExact(start, "HH:mm", out var s) || !TimeOnly.TryParseExact(end, "HH:mm", out var e) || e <= s)
            return ShiftChangeFailure.Invalid;
        if (start == w.PlannedStart && end == w.PlannedEnd) return ShiftChangeFailure.Same;
        return w.StartedAt is not null ? ShiftChangeFailure.Started : null;
    }

    public static JsonObject RequestBody(WorkShift w, string start, string end, string? reason, string idempotencyKey, string? subjectSub)
    {
        var body = new JsonObject
        {
            ["shiftId"] = w.Id,
            ["date"] = w.Date,
            ["start"] = start,
            ["end"] = end,
            ["idempotencyKey"] = idempotencyKey,
        };
        if (!string.IsNullOrWhiteSpace(reason)) body["reason"] = reason.Trim();
        if (subjectSub is not null) body["subjectSub"] = subjectSub;
        return body;
    }

    /// <summary>Sends the request (<c>POST staff/shift-changes</c>); true when the server already had it (same key).</summary>
    public static async Task<bool> SubmitAsync(StaffApi api, JsonObject body, CancellationToken ct)
    {
        try
        {
            var reply = await api.PostAsync("staff/shift-changes", body, ct).ConfigureAwait(false);
            return reply?["duplicate"] is JsonValue v && v.TryGetValue<bool>(out var dup) && dup;
        }
        catch (StaffApiException e) when (FailureOf(e.Status, e.ErrorCode) == ShiftChangeFailure.Duplicate)
        {
            return true;
        }
    }

    /// <summary>The failure of an error reply; <see cref="Unknown"/> when it has no own text.</summary>
    public static ShiftChangeFailure FailureOf(int status, string? code) => code switch
    {
        "invalid_time" or "invalid" => ShiftChangeFailure.Invalid,
        "same" or "unchanged" => ShiftChangeFailure.Same,
        "started" => ShiftChangeFailure.Started,
        "payroll_locked" or "locked" => ShiftChangeFailure.Locked,
        "duplicate" => ShiftChangeFailure.Duplicate,
        "not_yours" or "mismatch" => ShiftChangeFailure.Mismatch,
        "not_found" => ShiftChangeFailure.NotFound,
        "forbidden" => ShiftChangeFailure.Forbidden,
        _ => status switch
        {
            403 => ShiftChangeFailure.Forbidden,
            404 => ShiftChangeFailure.NotFound,
            409 => ShiftChangeFailure.Duplicate,
            423 => ShiftChangeFailure.Locked,
            400 or 422 => ShiftChangeFailure.Invalid,
            _ => Unknown,
        },
    };

    /// <summary>A schedule chip: "14.05 09:00–17:00".</summary>
    public static string RowText(WorkShift w)
    {
        var day = w.Date.Length == 10 ? w.Date[8..10] + "." + w.Date[5..7] : w.Date;
        return $"{day} {w.PlannedStart ?? "?"}–{w.PlannedEnd ?? "?"}".Trim();
    }
}
