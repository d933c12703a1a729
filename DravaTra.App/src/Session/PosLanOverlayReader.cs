/*
 * Computes order overlay patches from the POS command journal and caches work at two levels:
 * per-operation record views, and the final patch dictionary. OwnAsync pages through journal heads
 * and keeps one cache entry per OperationId, which is reset when its Seq changes. It returns the
 * records attributed to this register. ReadAsync compares that array by reference and the LAN side
 * by value with the previous call, and rebuilds patches only when either differs.
 */
using System.Threading.Tasks;
using Garvora.Sync;
using Garvora.Sync.Autonomy;

namespace DravaTra.App.Session;

/// <summary>Кэширующее вычисление overlay-патчей заказов по журналу POS с учётом LAN-стороны (см. <see cref="ReadAsync"/>).</summary>
public sealed class PosLanOverlayReader
{
    /// <summary>Размер страницы чтения журнала по умолчанию.</summary>
    public const int DefaultPageSize = 256;

    /// <summary>
    /// Cache keyed by OperationId with ordinal comparison; each entry is valid only for the Seq it
    /// was created with.
    /// </summary>
    private readonly Dictionary<string, Known> _known = new(StringComparer.Ordinal);
    /// <summary>
    /// Incremented once per OwnAsync call and stamped on every entry seen, so entries not seen in
    /// the latest pass can be removed.
    /// </summary>
    private long _pass;
    private CommandRecord[]? _memoOwn;
    private LanSide? _memoLan;
    private bool _memoHadLan;
    private IReadOnlyDictionary<string, OrderOverlay.Patch>? _memoPatches;
    private readonly int _pageSize;

    public PosLanOverlayReader(int pageSize = DefaultPageSize) => _pageSize = pageSize;

    /// <summary>LAN-сторона снимка: записи LAN-журнала, свой origin и набор включённых origin'ов.</summary>
    public sealed record LanSide(IReadOnlyList<LanEntry> Entries, string SelfOrigin, IReadOnlySet<string>? Included);

    /// <summary>Число фактических пересборок overlay-чтения (для диагностики и тестов).</summary>
    public int Computations { get; private set; }

    /// <summary>
    /// Counts entries that currently hold a stripped body copy; entries without one keep only the
    /// Seq, V2 flag and view.
    /// </summary>
    public int CachedBodies => _known.Values.Count(k => k.Body is not null);

    /// <summary>Число отпечатков в кэше.</summary>
    public int KnownRecords => _known.Count;

    /// <summary>Патчи overlay по наблюдаемым записям журнала и LAN-стороне. Если записи и LAN-сторона совпадают с прошлым вычислением, возвращается прежний результат без пересборки.</summary>
    public async Task<IReadOnlyDictionary<string, OrderOverlay.Patch>> ReadAsync(CommandJournal journal, Func<LanSide?> lanSide)
    {
        var own = await OwnAsync(journal).ConfigureAwait(false);
        var lan = lanSide();
        // The cached result is returned only if every record instance is identical and the LAN
        // side matches by value.
        if (_memoPatches != null && SameOwn(own) && SameLan(lan))
        {
            return _memoPatches;
        }
        // With no LAN side, only the pending overlay of own records is built; otherwise LAN
        // entries are merged in using the self origin and the included-origin set.
        var patches = lan is null
            ? OrderOverlay.Pending(own, false)
            : LanOverlay.Patches(own, lan.Entries, lan.SelfOrigin, lan.Included);
        Computations++;
        _memoOwn = own;
        _memoLan = lan;
        _memoHadLan = lan is not null;
        _memoPatches = patches;
        return patches;
    }

    /// <summary>Постраничное чтение журнала: собирает представления записей, относимых к этой кассе, переиспользуя кэшированные тела и удаляя из кэша отпечатки, не встреченные в этом проходе.</summary>
    public async Task<CommandRecord[]> OwnAsync(CommandJournal journal)
    {
        var pass = ++_pass;
        var own = new List<CommandRecord>();
        await journal.ForEachAccountHeadAsync(_pageSize, NeedsBody, page =>
        {
            foreach (var (head, relation, body) in page)
            {
                // A missing entry or a changed Seq gets a fresh entry, which drops any cached
                // body, V2 flag and view.
                if (!_known.TryGetValue(head.OperationId, out var e) || e.Seq != head.Seq)
                {
                    e = new Known { Seq = head.Seq };
                    _known[head.OperationId] = e;
                }
                e.Pass = pass;
                var candidate = IsCandidate(head);
                if (body != null)
                {
                    // The V2 flag is set from any fetched body. Only candidates keep the body,
                    // with ReceiptJson and LastError cleared, and their view is reset so it is
                    // rebuilt from the new body.
                    e.V2 = V2Wire.LooksLike(body.EnvelopeJson);
                    if (candidate) { e.Body = body with { ReceiptJson = null, LastError = null }; e.View = null; }
                }
                // Peer records count as this register's only after their body was seen and
                // recognised as V2.
                var attributed = relation != ActorAccess.Relation.Peer || e.V2 == true;
                // Bodies are kept only for attributed candidates, so a record that stops being
                // pending loses its copy.
                if (!candidate || !attributed) { if (e.Body != null) { e.Body = null; e.View = null; } }
                if (attributed)
                {
                    own.Add(ViewOf(e, head, candidate));
                }
            }
        }).ConfigureAwait(false);
        // Stale entries can exist only if there are more entries than own records; for example 5
        // entries and 3 own records triggers the scan.
        if (_known.Count > own.Count)
        {
            foreach (var key in _known.Where(kv => kv.Value.Pass != pass).Select(kv => kv.Key).ToList())
            {
                _known.Remove(key);
            }
        }
        return own.ToArray();
    }

    /// <summary>
    /// Tells the journal whether to load a row's body. An unclassified peer row is fetched to learn
    /// V2, and a known non-V2 peer row is skipped. Any other row is fetched only if it is a
    /// candidate with no cached body.
    /// </summary>
    private bool NeedsBody(JournalRow head, ActorAccess.Relation relation)
    {
        _known.TryGetValue(head.OperationId, out var e);
        e = e is not null && e.Seq == head.Seq ? e : null;
        if (relation == ActorAccess.Relation.Peer)
        {
            if (e?.V2 is null) return true;
            if (e.V2 == false) return false;
        }
        return IsCandidate(head) && e?.Body is null;
    }

    internal static bool IsCandidate(JournalRow head) =>
        head.State is CommandState.Pending or CommandState.InFlight or CommandState.Deferred
        && !head.IsQuarantined
        && SignalRoutes.Parse(head.Route) is SignalRoutes.Route.Order;

    private static CommandRecord ViewOf(Known k, JournalRow head, bool candidate)
    {
        // The cached view is reused while its source (body or head), state and quarantine are
        // unchanged. This keeps instances stable for SameOwn.
        var fromBody = candidate && k.Body is not null;
        if (k.View is not null && k.ViewFromBody == fromBody && k.ViewState == head.State && k.ViewQuarantine == head.Quarantine)
        {
            return k.View;
        }
        // A body-based view takes State from the head and falls back to the head's quarantine. A
        // head-only view has empty envelope and payload JSON, and UpdatedAtMs copied from
        // CreatedAtMs.
        k.View = fromBody
            ? k.Body! with { State = head.State, Quarantine = k.Body.Quarantine ?? head.Quarantine }
            : new CommandRecord
            {
                OperationId = head.OperationId,
                Seq = head.Seq,
                Type = head.Type,
                Route = head.Route,
                Entity = head.Entity,
                Financial = head.Financial,
                EnvelopeJson = "",
                PayloadJson = "",
                Actor = head.Actor,
                State = head.State,
                Code = head.Code,
                NextAttemptAtMs = head.NextAttemptAtMs,
                CreatedAtMs = head.CreatedAtMs,
                UpdatedAtMs = head.CreatedAtMs,
                Quarantine = head.Quarantine,
            };
        k.ViewFromBody = fromBody;
        k.ViewState = head.State;
        k.ViewQuarantine = head.Quarantine;
        return k.View;
    }

    private bool SameOwn(CommandRecord[] own)
    {
        var m = _memoOwn;
        if (m == null || m.Length != own.Length)
        {
            return false;
        }
        for (var i = 0; i < own.Length; i++)
        {
            // Reference comparison is enough because ViewOf returns the same instance while
            // nothing relevant changed.
            if (!ReferenceEquals(m[i], own[i]))
            {
                return false;
            }
        }
        return true;
    }

    private bool SameLan(LanSide? lan)
    {
        if (lan is null || _memoLan is null)
        {
            // If both calls lack a LAN side, it counts as unchanged; if only one has it, it counts
            // as changed.
            return lan is null && !_memoHadLan;
        }
        var a = _memoLan;
        return a.SelfOrigin == lan.SelfOrigin
            && SameSet(a.Included, lan.Included)
            && (ReferenceEquals(a.Entries, lan.Entries) || (a.Entries.Count == lan.Entries.Count && a.Entries.SequenceEqual(lan.Entries)));
    }

    private static bool SameSet(IReadOnlySet<string>? a, IReadOnlySet<string>? b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a is null || b is null)
        {
            return false;
        }
        // Two sets are treated as equal when their counts match and every element of one is in the
        // other.
        return a.Count == b.Count && a.All(b.Contains);
    }

    private sealed class Known
    {
        public long Seq;
        public long Pass;
        public CommandRecord? Body;
        public bool? V2;
        public CommandRecord? View;
        public CommandState ViewState;
        public string? ViewQuarantine;
        public bool ViewFromBody;
    }
}
