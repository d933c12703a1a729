namespace Garvora.Sync;

/// <summary>
/// Sends the journal's due rows in journal order, each through the transport whose prefix its
/// route starts with. A delivered row leaves the journal; a refused one stays
/// <see cref="CommandState.Failed"/>; a row that did not get through waits
/// (<see cref="CommandState.Deferred"/>, growing back-off) and stops the pass, so later rows are
/// never sent ahead of it; a money row whose send broke becomes
/// <see cref="CommandState.Uncertain"/> and waits for a retry decision.
/// </summary>
public sealed class SyncEngine(CommandJournal journal, IReadOnlyList<(string Prefix, ICommandTransport Transport)> transports)
{
    private readonly SemaphoreSlim _pass = new(1, 1);

    public CommandJournal Journal => journal;

    /// <summary>Back-off before the next attempt: 2, 4, 8 … seconds, at most 5 minutes.</summary>
    public static long BackoffMs(int attempts) => Math.Min(300_000L, 1000L << Math.Clamp(attempts, 1, 9));

    /// <summary>One pass over the due rows; returns how many were delivered.</summary>
    public async Task<int> DrainOnceAsync(CancellationToken ct = default)
    {
        await _pass.WaitAsync(ct).ConfigureAwait(false);
        var delivered = 0;
        try
        {
            foreach (var row in await journal.DueAsync(ct).ConfigureAwait(false))
            {
                var transport = transports.FirstOrDefault(t => row.Route.StartsWith(t.Prefix, StringComparison.Ordinal)).Transport;
                if (transport is null) continue;
                await journal.UpdateAsync(row.OperationId, r => r with { State = CommandState.InFlight }).ConfigureAwait(false);
                CommandSendResult result;
                try { result = await transport.SendAsync(row, ct).ConfigureAwait(false); }
                catch (Exception ex) when (ex is HttpRequestException or IOException or TimeoutException
                                               || ex is TaskCanceledException && !ct.IsCancellationRequested)
                {
                    result = new CommandSendResult(CommandSendOutcome.NotSent, ex.Message);
                }
                var attempts = row.Attempts + 1;
                if (result.Outcome == CommandSendOutcome.Delivered)
                {
                    await journal.RemoveIfAsync(row.OperationId, _ => true).ConfigureAwait(false);
                    delivered++;
                    continue;
                }
                if (result.Outcome == CommandSendOutcome.Rejected)
                {
                    await journal.UpdateAsync(row.OperationId, r => r with
                    {
                        State = CommandState.Failed, Code = result.Code, Attempts = attempts, ReceiptJson = result.ReplyJson,
                    }).ConfigureAwait(false);
                    continue;
                }
                var uncertain = result.Outcome == CommandSendOutcome.Broken && row.Financial;
                await journal.UpdateAsync(row.OperationId, r => r with
                {
                    State = uncertain ? CommandState.Uncertain : CommandState.Deferred,
                    Attempts = attempts, LastError = result.Code,
                    NextAttemptAtMs = uncertain ? null : journal.Now() + BackoffMs(attempts),
                }).ConfigureAwait(false);
                break;
            }
        }
        finally
        {
            _pass.Release();
            await journal.RefreshAsync().ConfigureAwait(false);
        }
        return delivered;
    }
}
