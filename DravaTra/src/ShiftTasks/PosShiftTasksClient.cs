using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Json;

namespace DravaTra.ShiftTasks;

/// <summary>The site's task board through the money API: <c>POST {ApiBase}/tasks/board</c> to read, <c>/tasks/toggle</c> to mark done or reopen.</summary>
public sealed class PosShiftTasksClient(MoneyPost post)
{
    public async Task<ShiftTaskBoard> BoardAsync(string locationId, CancellationToken ct = default)
    {
        var reply = await post.PostAsync("/tasks/board", new JsonObject { ["locationId"] = locationId }, ct).ConfigureAwait(false);
        return new ShiftTaskBoard(
            reply?["items"]?.Deserialize<List<ShiftTaskItem>>(GarvoraJson.Options) ?? [],
            reply?["tags"]?.Deserialize<List<ShiftTaskTag>>(GarvoraJson.Options) ?? []);
    }

    /// <summary>Marks the task done (or open again); the server's copy of the task.</summary>
    public async Task<ShiftTaskItem?> ToggleAsync(string locationId, string taskId, bool done, CancellationToken ct = default)
    {
        var reply = await post.PostAsync("/tasks/toggle", new JsonObject { ["locationId"] = locationId, ["taskId"] = taskId, ["done"] = done }, ct)
            .ConfigureAwait(false);
        return reply?["task"]?.Deserialize<ShiftTaskItem>(GarvoraJson.Options);
    }
}
