using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Core.SupportDiag;

/// <summary>Сборка пакета диагностики и подгонка его под предельный размер.</summary>
public static class DiagBundles
{
    /// <summary>Пакет: вид, запрос, приложение, контекст, снимок состояния и журнал диагностики.</summary>
    public static JsonObject Build(string kind, string requestId, DiagAppInfo app, DiagContextInfo context,
        JsonObject state, JsonObject journal) => new()
    {
        ["schema"] = DiagContract.SchemaVersion,
        ["kind"] = kind,
        ["requestId"] = requestId,
        ["createdAt"] = DateTimeOffset.UtcNow.ToString("O"),
        ["app"] = JsonSerializer.SerializeToNode(app, JsonOpts),
        ["context"] = JsonSerializer.SerializeToNode(context, JsonOpts),
        ["state"] = state,
        ["journal"] = journal,
    };

    /// <summary>
    /// Строка пакета не длиннее <paramref name="maxBytes"/> байт UTF-8: сначала отбрасываются самые старые
    /// события журнала, затем журнал целиком, затем снимок состояния; что убрано — пишется в «truncated».
    /// </summary>
    public static string Fit(JsonObject bundle, int maxBytes)
    {
        var text = bundle.ToJsonString();
        if (Size(text) <= maxBytes) return text;
        var dropped = 0;
        if (bundle["journal"]?["events"] is JsonArray events)
        {
            // Halving the batch keeps the number of reserialisations logarithmic in the event count.
            while (events.Count > 0 && Size(text) > maxBytes)
            {
                var excess = Size(text) - maxBytes;
                var n = Math.Clamp(excess / 200, 1, events.Count);
                for (var i = 0; i < n; i++) events.RemoveAt(0);
                dropped += n;
                bundle["truncated"] = new JsonObject { ["events"] = dropped };
                text = bundle.ToJsonString();
            }
        }
        foreach (var part in new[] { "journal", "state" })
        {
            if (Size(text) <= maxBytes) break;
            bundle.Remove(part);
            var note = bundle["truncated"] as JsonObject ?? new JsonObject();
            note[part] = true;
            bundle["truncated"] = note;
            text = bundle.ToJsonString();
        }
        return text;
    }

    private static int Size(string s) => Encoding.UTF8.GetByteCount(s);

    private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);
}
