using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Storage;
using Garvora.Platform.Paths;

namespace DravaTra.Print;

/// <summary>
/// Writes document-setting edits into a location's view file. The file is read fresh (with its ETag where the
/// storage gives one); each edit is merged path by path, and a path whose value another device changed since the
/// edit was made (neither the edit's base nor its new value) makes the save a conflict with nothing written. The
/// merged file (revision + 1) goes through <c>put</c> when given, else as a <c>view.write</c> frame of the changed
/// paths on the cloud socket.
/// </summary>
public sealed class PosPrintDocsWriter(
    IS3Storing storage, Func<string> bucket, Func<string, CancellationToken, Task<bool>>? sendFrame,
    Func<string, string, CancellationToken, Task<bool>>? put, Func<DateTimeOffset>? now)
{
    public async Task<PrintDocsSave> WriteAsync(string path, string locationId, IReadOnlyList<PrintDocsEdit> edits, CancellationToken ct)
    {
        string text;
        string? etag = null;
        try
        {
            if (storage is IS3ConditionalStoring conditional) (text, etag) = await conditional.DownloadTextWithEtagAsync(bucket(), path, ct).ConfigureAwait(false);
            else text = await storage.DownloadTextAsync(bucket(), path, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return new PrintDocsSave(PrintDocsSaveKind.Failed, e.Message, null); }
        JsonObject file;
        try { file = JsonNode.Parse(text) as JsonObject ?? []; }
        catch (JsonException e) { return new PrintDocsSave(PrintDocsSaveKind.Failed, e.Message, null); }

        var set = new JsonObject();
        foreach (var edit in edits)
            foreach (var (p, value) in edit.Set)
            {
                var current = PrintDocsEdit.At(file, p);
                if (!JsonNode.DeepEquals(current, edit.Base[p]) && !JsonNode.DeepEquals(current, value))
                    return new PrintDocsSave(PrintDocsSaveKind.Conflict, p, null);
            }
        foreach (var edit in edits)
        {
            edit.ApplyTo(file);
            foreach (var (p, value) in edit.Set) set[p] = value?.DeepClone();
        }
        var rev = (file["rev"] is JsonValue r && r.TryGetValue<int>(out var n) ? n : 0) + 1;
        file["rev"] = rev;
        file["updatedAt"] = (now ?? (() => DateTimeOffset.UtcNow))().UtcDateTime.ToString("O");
        var written = file.ToJsonString();
        bool delivered;
        if (put is not null) delivered = await put(path, written, ct).ConfigureAwait(false);
        else if (sendFrame is not null)
            delivered = await sendFrame(new JsonObject
            {
                ["type"] = "view.write", ["path"] = path, ["locationId"] = locationId, ["rev"] = rev, ["baseEtag"] = etag, ["set"] = set,
            }.ToJsonString(), ct).ConfigureAwait(false);
        else return new PrintDocsSave(PrintDocsSaveKind.Failed, "no route", null);
        return delivered ? new PrintDocsSave(PrintDocsSaveKind.Saved, null, written) : new PrintDocsSave(PrintDocsSaveKind.Failed, "not delivered", null);
    }
}
