namespace DravaTra.Print;

/// <summary>Carries a location's waiting document edits into its view file and keeps the answer with them.</summary>
public sealed class PosPrintDocsSync(PosPrintDocsWriter writer, PosPrintDocsPending pending)
{
    /// <summary>One attempt: saved edits leave the register; a conflict or failure keeps them, with its answer.</summary>
    public async Task<PrintDocsSave> FlushAsync(string path, string locationId, CancellationToken ct)
    {
        var edits = pending.Get(locationId);
        if (edits.Count == 0) return new PrintDocsSave(PrintDocsSaveKind.Saved, null, null);
        var answer = await writer.WriteAsync(path, locationId, edits, ct).ConfigureAwait(false);
        if (answer.Kind == PrintDocsSaveKind.Saved) pending.Drop(locationId, edits.Count);
        else pending.SetLast(locationId, answer.Kind);
        return answer;
    }

    /// <summary>Forgets the location's waiting edits: the view file stays as the cloud has it.</summary>
    public Task DiscardAsync(string locationId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        pending.Drop(locationId, int.MaxValue);
        return Task.CompletedTask;
    }
}
