using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Taking;
using Garvora.Core.Storage;

namespace DravaTra.OrderLifecycle;

/// <summary>
/// Writes the location's stop list (<c>users/{owner}/locations/{loc}/stop-list.json</c> in the data bucket): one entry
/// per stopped item with its category, how it was stopped and, for "today", when the stop ends (the location's
/// midnight). Putting an item back on sale removes its entry. Only a writable storage of a real brand takes writes.
/// </summary>
public sealed class PosItemStopWriter(IS3Storing storage, Func<string> bucket, Func<CancellationToken, Task<string>> owner,
    Func<bool> demo)
{
    /// <summary>Whether stops can be written here at all.</summary>
    public bool Writable => storage is IS3Writing && !demo();

    /// <summary>
    /// Stops the item (or puts it back, <see cref="PosStopMode.Resume"/>); the warning, when there is one, says what the
    /// stop could not do as asked (an unknown time zone ends "today" at this register's midnight).
    /// </summary>
    public async Task<(PosStopWrite Result, string? Warning)> SetAsync(string itemId, string? categoryId, string locationId,
        PosStopMode mode, string? timeZone, CancellationToken ct)
    {
        if (storage is not IS3Writing w || demo()) return (PosStopWrite.Unsupported, null);
        try
        {
            var key = $"users/{await owner(ct).ConfigureAwait(false)}/locations/{locationId}/stop-list.json";
            JsonObject file;
            try { file = JsonNode.Parse(await w.DownloadTextAsync(bucket(), key, ct).ConfigureAwait(false)) as JsonObject ?? []; }
            catch (FileNotFoundException) { file = []; }
            var items = file["items"] as JsonObject ?? [];
            file["items"] = items;
            string? warning = null;
            if (mode == PosStopMode.Resume) items.Remove(itemId);
            else
            {
                var entry = new JsonObject
                {
                    ["categoryId"] = categoryId,
                    ["mode"] = mode switch { PosStopMode.StopToday => "today", PosStopMode.OneOrder => "oneOrder", _ => "stop" },
                    ["at"] = DateTimeOffset.UtcNow.ToString("O"),
                };
                if (mode == PosStopMode.StopToday)
                {
                    var (until, known) = EndOfDay(DateTimeOffset.UtcNow, timeZone);
                    entry["until"] = until.ToString("O");
                    if (!known) warning = "time zone unknown: the stop ends at this register's midnight";
                }
                items[itemId] = entry;
            }
            await w.UploadTextAsync(bucket(), key, file.ToJsonString(), ct).ConfigureAwait(false);
            return (PosStopWrite.Saved, warning);
        }
        catch (HttpRequestException e) when (e.StatusCode is null) { return (PosStopWrite.Offline, null); }
        catch (Exception e) when (e is HttpRequestException or IOException or JsonException) { return (PosStopWrite.Failed, e.Message); }
    }

    /// <summary>The next midnight in the zone (the register's own zone when it is unknown), and whether the zone was known.</summary>
    private static (DateTimeOffset Until, bool Known) EndOfDay(DateTimeOffset now, string? timeZone)
    {
        TimeZoneInfo zone;
        var known = true;
        try { zone = string.IsNullOrWhiteSpace(timeZone) ? throw new TimeZoneNotFoundException() : TimeZoneInfo.FindSystemTimeZoneById(timeZone); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { zone = TimeZoneInfo.Local; known = false; }
        var local = TimeZoneInfo.ConvertTime(now, zone);
        var midnight = local.Date.AddDays(1);
        return (new DateTimeOffset(midnight, zone.GetUtcOffset(midnight)), known);
    }
}
