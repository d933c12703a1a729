using Garvora.Auth;
using Garvora.Core.Cache;
using Garvora.Core.Platform;
using Garvora.Core.Storage;

namespace Garvora.Sync;

/// <summary>
/// The device's sync: its installation id, the command journal (SQLite under the app-data root),
/// the engine that sends it and the order-signal sink. <see cref="Kick"/> asks for a send pass
/// soon; passes also run every <c>kickDelayMs</c> while started.
/// </summary>
public sealed class SyncRuntime : IDisposable
{
    private readonly ISyncIdentity _identity;
    private readonly int _periodMs;
    private readonly CancellationTokenSource _life = new();
    private readonly SemaphoreSlim _kick = new(0, 1);
    private Task? _loop;

    public SyncRuntime(string product, AppDataLayout layout, IS3Storing storage, ISyncIdentity identity, string version,
        ICommandTransport? cloud, INetworkSignals? network, string? account, PreparedStore? store, Action<string, Exception>? log,
        IReadOnlyList<(string Prefix, ICommandTransport Transport)> transports, Func<long>? clock, int kickDelayMs, ICommandSigner? signer)
    {
        Product = product;
        Version = version;
        Storage = storage;
        _identity = identity;
        _periodMs = Math.Max(500, kickDelayMs);
        Log = log;
        InstallationId = LoadInstallationId(layout);
        var opened = store ?? OpenStore(layout);
        if (opened.Store is SqliteCommandStore sqlite)
        {
            Journal = new CommandJournal(sqlite, account, clock) { StationSigner = signer };
            Transport = cloud;
            var all = cloud is null ? transports : [.. transports, ("signal:", cloud)];
            Engine = new SyncEngine(Journal, all);
        }
        else if (opened.Error is { } error) log?.Invoke("journal", error);
        Signals = new SyncSignals(() => Journal);
        if (network is not null) network.Changed += () => { if (network.IsAvailable) Kick(); };
    }

    public string Product { get; }
    public string Version { get; }
    public IS3Storing Storage { get; }
    public string InstallationId { get; }
    private Action<string, Exception>? Log { get; }

    /// <summary>Null when the journal file could not be opened: the register then works without one.</summary>
    public CommandJournal? Journal { get; }

    public SyncEngine? Engine { get; }

    /// <summary>The cloud transport of order signals (null when none was given).</summary>
    public ICommandTransport? Transport { get; }

    public SyncSignals Signals { get; }

    public SyncStatus Status => Journal?.Status ?? new SyncStatus();

    /// <summary>The stable id of this installation, made once and kept in <c>installation-id</c>.</summary>
    public static string LoadInstallationId(AppDataLayout layout)
    {
        var path = Path.Combine(layout.Root, "installation-id");
        try
        {
            if (File.Exists(path) && File.ReadAllText(path).Trim() is { Length: > 0 } id) return id;
        }
        catch (IOException) { }
        var fresh = Guid.NewGuid().ToString("N");
        File.WriteAllText(path, fresh);
        return fresh;
    }

    /// <summary>Opens the journal file <c>sync-journal.db</c> (schema 2); a failure is kept, not thrown.</summary>
    public static PreparedStore OpenStore(AppDataLayout layout) =>
        PreparedStore.OpenSqlite(Path.Combine(layout.Root, "sync-journal.db"));

    /// <summary>The cloud a brand lives on, as a cache key ("api.example.com").</summary>
    public static string CloudOf(BrandInfo brand) =>
        Uri.TryCreate(brand.ApiBase, UriKind.Absolute, out var u) ? u.Host.ToLowerInvariant() : brand.ApiBase;

    /// <summary>Starts the send loop.</summary>
    public async Task StartAsync()
    {
        if (Journal is not null) await Journal.RefreshAsync().ConfigureAwait(false);
        _loop ??= Task.Run(LoopAsync);
    }

    /// <summary>After a sign-in or sign-out: sending waits while nobody is signed in.</summary>
    public async Task OnIdentityChangedAsync()
    {
        if (Journal is null) return;
        var signedIn = await _identity.IsSignedInAsync(_life.Token).ConfigureAwait(false);
        Journal.SetStatus(Journal.Status with { AuthRequired = !signedIn });
        await Journal.RefreshAsync().ConfigureAwait(false);
    }

    /// <summary>Asks for a send pass now.</summary>
    public void Kick()
    {
        if (_kick.CurrentCount == 0) try { _kick.Release(); } catch (SemaphoreFullException) { }
    }

    private async Task LoopAsync()
    {
        while (!_life.IsCancellationRequested)
        {
            try
            {
                await _kick.WaitAsync(_periodMs, _life.Token).ConfigureAwait(false);
                if (Engine is not null && !Status.AuthRequired) await Engine.DrainOnceAsync(_life.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex) { Log?.Invoke("drain", ex); }
        }
    }

    public void Dispose()
    {
        _life.Cancel();
        _life.Dispose();
    }
}
