using System.Text.Json;
using Garvora.Core.Cache;
using Garvora.Sync.Autonomy;
using Microsoft.Data.Sqlite;

namespace Garvora.Sync;

/// <summary>
/// The device's journal of commands for the cloud (cash shifts, receipts, order signals), kept in
/// the SQLite file of <see cref="SqliteCommandStore"/> so nothing is lost offline or on a crash.
/// Rows keep the order they were written in (<see cref="CommandRecord.Seq"/>) and are sent in that
/// order by <see cref="SyncEngine"/>; a delivered row leaves the journal, a refused one stays for
/// the cashier to decide.
/// </summary>
public sealed class CommandJournal
{
    private readonly SqliteConnection _db;
    private readonly Func<long> _clock;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public CommandJournal(SqliteCommandStore store, string? account, Func<long>? clock = null)
    {
        _db = store.Connection;
        Account = account;
        _clock = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    /// <summary>The account whose rows this device sends; other accounts' rows wait for their sign-in.</summary>
    public string? Account { get; set; }

    /// <summary>The person now at the register; rows of others are <see cref="ActorAccess.Relation.Peer"/>.</summary>
    public string? Actor { get; set; }

    /// <summary>Signs the envelope of each new command when the station has a key.</summary>
    public ICommandSigner? StationSigner { get; set; }

    public SyncStatus Status { get; private set; } = new();

    public event Action<SyncStatus>? StatusChanged;

    /// <summary>Writes a new command at the end of the journal.</summary>
    public async Task<CommandRecord> AppendAsync(string type, string route, string payloadJson, string? entity = null,
        bool financial = false, string? operationId = null, CancellationToken ct = default)
    {
        var now = _clock();
        var rec = new CommandRecord
        {
            OperationId = operationId ?? Guid.NewGuid().ToString("N"), Type = type, Route = route, Entity = entity,
            Financial = financial, PayloadJson = payloadJson, Actor = Actor, State = CommandState.Pending,
            CreatedAtMs = now, UpdatedAtMs = now,
        };
        rec = rec with { EnvelopeJson = StationSigner?.SignEnvelope(rec) ?? "" };
        await WithLockAsync(() =>
        {
            using var cmd = Command("INSERT INTO commands (op_id, name, body, created_at, status, account) VALUES ($id, $name, $body, $at, $st, $acc);");
            cmd.Parameters.AddWithValue("$id", rec.OperationId);
            cmd.Parameters.AddWithValue("$name", rec.Route);
            cmd.Parameters.AddWithValue("$body", JsonSerializer.Serialize(rec));
            cmd.Parameters.AddWithValue("$at", now);
            cmd.Parameters.AddWithValue("$st", rec.State.ToString());
            cmd.Parameters.AddWithValue("$acc", (object?)Account ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            rec = rec with { Seq = LastSeq() };
            return 0;
        }, ct).ConfigureAwait(false);
        await RefreshAsync().ConfigureAwait(false);
        return rec;
    }

    /// <summary>Every row of this account, in journal order.</summary>
    public Task<IReadOnlyList<CommandRecord>> SnapshotAsync(CancellationToken ct = default) =>
        WithLockAsync<IReadOnlyList<CommandRecord>>(() => ReadRows(0, int.MaxValue), ct);

    /// <summary>Pages through this account's rows; bodies come only with heads <paramref name="matches"/> accepts.</summary>
    public async Task ForEachVisibleHeadAsync(int pageSize, Func<JournalRow, bool> matches,
        Action<IReadOnlyList<(JournalRow Head, CommandRecord? Body)>> onPage, CancellationToken ct = default)
    {
        long after = 0;
        while (true)
        {
            var rows = await WithLockAsync(() => ReadRows(after, pageSize), ct).ConfigureAwait(false);
            if (rows.Count == 0) return;
            onPage(rows.Select(r => (JournalRow.Of(r), matches(JournalRow.Of(r)) ? r : null)).ToList());
            after = rows[^1].Seq;
        }
    }

    /// <summary>Like <see cref="ForEachVisibleHeadAsync"/>, with each row's relation to the current actor.</summary>
    public async Task ForEachAccountHeadAsync(int pageSize, Func<JournalRow, ActorAccess.Relation, bool> needsBody,
        Action<IReadOnlyList<(JournalRow Head, ActorAccess.Relation Relation, CommandRecord? Body)>> onPage, CancellationToken ct = default)
    {
        long after = 0;
        while (true)
        {
            var rows = await WithLockAsync(() => ReadRows(after, pageSize), ct).ConfigureAwait(false);
            if (rows.Count == 0) return;
            onPage(rows.Select(r =>
            {
                var head = JournalRow.Of(r);
                var rel = ActorAccess.Of(r.Actor, Actor);
                return (head, rel, needsBody(head, rel) ? r : null);
            }).ToList());
            after = rows[^1].Seq;
        }
    }

    /// <summary>The cashier saw a refusal: the refused row leaves the journal.</summary>
    public Task<bool> AcknowledgeAsync(string operationId) =>
        RemoveIfAsync(operationId, r => r.State == CommandState.Failed);

    /// <summary>A conflict is settled in the cloud's favour: the local row leaves the journal.</summary>
    public Task<bool> ResolveConflictAsync(string operationId) =>
        RemoveIfAsync(operationId, r => r.State == CommandState.Failed);

    /// <summary>A set-aside row is dropped for good; only quarantined rows can be.</summary>
    public Task<bool> DiscardQuarantinedAsync(string operationId) =>
        RemoveIfAsync(operationId, r => r.Quarantine is not null || r.State == CommandState.QuarantineRequested);

    /// <summary>Puts a waiting, refused or set-aside row back in line to be sent now.</summary>
    public async Task<bool> RetryNowAsync(string operationId)
    {
        var done = await UpdateAsync(operationId, r => r.State is CommandState.InFlight ? null
            : r with { State = CommandState.Pending, NextAttemptAtMs = null, Quarantine = null, Code = null }).ConfigureAwait(false);
        await RefreshAsync().ConfigureAwait(false);
        return done;
    }

    /// <summary>Recounts the journal and tells watchers.</summary>
    public async Task RefreshAsync()
    {
        var rows = await SnapshotAsync().ConfigureAwait(false);
        var others = await WithLockAsync(() =>
        {
            using var cmd = Command("SELECT COUNT(*) FROM commands WHERE account IS NOT $acc;");
            cmd.Parameters.AddWithValue("$acc", (object?)Account ?? DBNull.Value);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }, default).ConfigureAwait(false);
        var status = new SyncStatus(
            rows.Count(r => r.State is CommandState.Pending or CommandState.InFlight or CommandState.Deferred && r.Quarantine is null),
            rows.Count(r => r.State is CommandState.Failed or CommandState.QuarantineRequested || r.Quarantine is not null),
            rows.Count(r => r.Financial && r.State is CommandState.Uncertain or CommandState.Recovering),
            others,
            Status.AuthRequired);
        SetStatus(status);
    }

    internal void SetStatus(SyncStatus status)
    {
        Status = status;
        StatusChanged?.Invoke(status);
    }

    /// <summary>
    /// Rows to send now, in journal order, up to the first row that must be waited for (one in
    /// back-off, or a money row of unknown outcome): later rows never overtake it. Refused and
    /// set-aside rows do not hold the line.
    /// </summary>
    internal async Task<IReadOnlyList<CommandRecord>> DueAsync(CancellationToken ct)
    {
        var now = _clock();
        var due = new List<CommandRecord>();
        foreach (var r in await SnapshotAsync(ct).ConfigureAwait(false))
        {
            if (r.Quarantine is not null || r.State is CommandState.Failed or CommandState.QuarantineRequested) continue;
            if (r.State is CommandState.Uncertain or CommandState.Recovering
                || r.State == CommandState.Deferred && (r.NextAttemptAtMs ?? 0) > now) break;
            due.Add(r);
        }
        return due;
    }

    internal long Now() => _clock();

    internal async Task<bool> UpdateAsync(string operationId, Func<CommandRecord, CommandRecord?> change)
    {
        return await WithLockAsync(() =>
        {
            var row = ReadOne(operationId);
            if (row is null || change(row) is not { } next) return false;
            next = next with { UpdatedAtMs = _clock() };
            using var cmd = Command("UPDATE commands SET body = $body, status = $st WHERE op_id = $id;");
            cmd.Parameters.AddWithValue("$body", JsonSerializer.Serialize(next));
            cmd.Parameters.AddWithValue("$st", next.State.ToString());
            cmd.Parameters.AddWithValue("$id", operationId);
            return cmd.ExecuteNonQuery() > 0;
        }, default).ConfigureAwait(false);
    }

    internal async Task<bool> RemoveIfAsync(string operationId, Func<CommandRecord, bool> allowed)
    {
        var done = await WithLockAsync(() =>
        {
            var row = ReadOne(operationId);
            if (row is null || !allowed(row)) return false;
            using var cmd = Command("DELETE FROM commands WHERE op_id = $id;");
            cmd.Parameters.AddWithValue("$id", operationId);
            return cmd.ExecuteNonQuery() > 0;
        }, default).ConfigureAwait(false);
        await RefreshAsync().ConfigureAwait(false);
        return done;
    }

    private CommandRecord? ReadOne(string operationId)
    {
        using var cmd = Command("SELECT rowid, body FROM commands WHERE op_id = $id;");
        cmd.Parameters.AddWithValue("$id", operationId);
        using var r = cmd.ExecuteReader();
        return r.Read() ? Parse(r.GetInt64(0), r.GetString(1)) : null;
    }

    private List<CommandRecord> ReadRows(long afterSeq, int limit)
    {
        using var cmd = Command("SELECT rowid, body FROM commands WHERE rowid > $after AND account IS $acc ORDER BY rowid LIMIT $lim;");
        cmd.Parameters.AddWithValue("$after", afterSeq);
        cmd.Parameters.AddWithValue("$acc", (object?)Account ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$lim", limit);
        using var r = cmd.ExecuteReader();
        var list = new List<CommandRecord>();
        while (r.Read()) if (Parse(r.GetInt64(0), r.GetString(1)) is { } rec) list.Add(rec);
        return list;
    }

    private static CommandRecord? Parse(long seq, string body) =>
        JsonSerializer.Deserialize<CommandRecord>(body) is { } rec ? rec with { Seq = seq } : null;

    private long LastSeq()
    {
        using var cmd = Command("SELECT last_insert_rowid();");
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    private SqliteCommand Command(string sql)
    {
        var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        return cmd;
    }

    private async Task<T> WithLockAsync<T>(Func<T> work, CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try { return work(); }
        catch (SqliteException e) when (e.SqliteErrorCode is 5 or 6)
        {
            // SQLITE_BUSY / SQLITE_LOCKED: another writer holds the database file right now.
            throw new DravaTra.Sync.JournalWriteException("the command journal is busy", e);
        }
        finally { _gate.Release(); }
    }
}
