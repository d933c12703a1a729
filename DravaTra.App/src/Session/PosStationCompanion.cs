/*
 * Keeps the station side of device pairing. It stores a persisted identity and a command outbox in
 * a JSON file, opens the device key lazily from a key store, and holds the staff grant in memory.
 * Pairing issues a QR, signs a claim with the device key and confirms it. Sign-in signs a server
 * challenge to obtain a grant, which staff requests and commands then embed. Commands are signed
 * and saved to the outbox before transmission, then settled from replies or reconciled by
 * ResumeAsync. State is replaced under _sync and saved through a temp file, and _gate serializes
 * pairing only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Sync.Autonomy;

namespace DravaTra.App.Session;

/// <summary>Lato station dell'abbinamento: identità del device, chiave
/// propria, grant di sessione e outbox durevole dei comandi firmati.</summary>
public sealed class PosStationCompanion
{
    /// <summary>
    /// Application tag sent when issuing the QR and embedded in the pairing claim.
    /// </summary>
    public const string App = "pos";
    public const string StateFileName = "pos-station-companion.json";
    /// <summary>
    /// Cap on closed outbox entries kept by Close; open entries are never trimmed.
    /// </summary>
    private const int KeepClosed = 50;

    private readonly PosStationApi _api;
    private readonly IStationKeyStore? _keys;
    private readonly string _keyName, _stateFile;
    private readonly Func<DateTimeOffset> _now;
    /// <summary>
    /// Taken only by PairSelfAsync, so two pairing ceremonies cannot interleave; sign-in and
    /// commands do not wait on it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);
    /// <summary>
    /// Guards each replacement of _state and the file write in Save.
    /// </summary>
    private readonly object _sync = new();

    private sealed record CompanionState(StationIdentity? Identity, IReadOnlyList<StationOutgoing> Outbox)
    {
    }

    /// <summary>
    /// Replaced wholesale through record `with` copies rather than mutated in place.
    /// </summary>
    private CompanionState _state;
    /// <summary>
    /// Stays null until Key() opens it or PairSelfAsync creates it.
    /// </summary>
    private IStationKey? _key;
    /// <summary>
    /// Not part of CompanionState, so it is never saved and a restart requires signing in again.
    /// </summary>
    private StationGrant? _grant;

    public PosStationCompanion(PosStationApi api, IStationKeyStore? keys,
        string dataDir, string installationId, Func<DateTimeOffset>? now = null)
    {
        _api = api; _keys = keys;
        // The key name is derived from the installation id, so each installation addresses its own
        // key in the store.
        _keyName = "DravaTra.Companion." + installationId;
        _stateFile = Path.Combine(dataDir, StateFileName);
        _now = now ?? (() => DateTimeOffset.UtcNow);
        // Load falls back to an empty state when the file is missing or unreadable.
        _state = Load(_stateFile);
    }

    public event Action? Changed;

    public StationIdentity? Identity => _state.Identity;

    /// <summary>Grant ancora valido; nessuno se la sessione è scaduta.</summary>
    public StationGrant? Grant
    {
        get
        {
            var g = _grant;
            // Strict comparison in unix seconds: with ExpiresAt 1000 and Now 1000 the grant is
            // already reported as null, although _grant itself is kept.
            return g != null && g.ExpiresAt > Now ? g : null;
        }
    }

    public IReadOnlyList<StationOutgoing> Outgoing => _state.Outbox;
    public bool CanPair => _keys != null;
    private long Now => _now().ToUnixTimeSeconds();

    /// <summary>
    /// If Open yields null, _key stays null and the store is asked again on the next call.
    /// </summary>
    private IStationKey? Key() =>
        _key ??= _keys?.Open(_keyName);

    // ---------- pairing (ceremony lato station) ----------

    /// <summary>Abbinamento QR: emetti, firma la claim con la chiave del
    /// device, conferma.</summary>
    public async Task<StationStep> PairSelfAsync(string name,
        CancellationToken ct = default)
    {
        // Checked before the gate is taken, so this early return needs no release.
        if (_keys == null) return StationStep.Fail("no_key_store");
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // 1) emissione del QR per questo device
            var (issue, qr) = await _api.IssueAsync(App, ct: ct).ConfigureAwait(false);
            // Prefers the server's code and falls back to issue_failed.
            if (qr?.Wire == null) return StationStep.Fail(issue.Code ?? "issue_failed", issue);
            var wire = qr.Wire;
            static string? S(JsonObject o, string k) => PosStationApi.Str(o, k);
            var stationId = S(wire, "st"); var locationId = S(wire, "lo");
            var token = S(wire, "tk");
            // All three wire fields are required to build the claim.
            if (stationId == null || locationId == null || token == null)
                return StationStep.Fail("bad_qr", issue);

            // Idempotente: già abbinati a questa postazione → niente nuovo pairId
            var existing = _state.Identity;
            // Already paired to this same station and location with a usable key: the new pair id
            // is declined and nothing is stored, though Changed still fires in finally.
            if (existing != null && existing.StationId == stationId
                && existing.LocationId == locationId && Key() != null)
            {
                await _api.DeclineAsync(qr.PairId, ct).ConfigureAwait(false);
                return StationStep.Done;
            }

            // 2) chiave del device e claim firmata completa
            var key = Key() ?? (_key = _keys.Create(_keyName));
            var claim = new Dictionary<string, object?>(StringComparer.Ordinal)
            {
                ["v"] = 1L,
                ["purpose"] = "pair.claim",
                ["stationId"] = stationId,
                ["locationId"] = locationId,
                ["pairId"] = qr.PairId,
                ["token"] = token,
                ["deviceKey"] = key.Jwk.ToMap(),
                ["app"] = App,
                ["iat"] = Now,
            };
            // Blank names are left out of the claim; others are whitespace-trimmed and capped at
            // 64 characters.
            if (!string.IsNullOrWhiteSpace(name)) claim["name"] = Trim(name.Trim(), 64);
            // Sign skips "sig", so the signature must be added last, after every other field.
            claim["sig"] = Sign(key, claim);

            var c = await _api.ClaimAsync(Jcs.Canonical(claim), ct).ConfigureAwait(false);
            if (!c.Ok || c.Body == null) return StationStep.Fail(c.Code ?? "claim_failed", c);
            var confirmCode = PosStationApi.Str(c.Body, "confirmCode");

            var f = await _api.ConfirmAsync(qr.PairId, confirmCode!, Trim(name, 64), ct)
                .ConfigureAwait(false);
            if (!f.Ok || f.Body == null) return StationStep.Fail(f.Code ?? "confirm_failed", f);

            // The fingerprint and the device id both come from the public key, tying the identity
            // to this key.
            var fp = KeyFpOf(key.Jwk);
            var id = new StationIdentity(
                PosStationApi.Str(f.Body, "stationId") ?? stationId,
                PosStationApi.Str(f.Body, "ownerId") ?? "",
                PosStationApi.Str(f.Body, "locationId") ?? locationId,
                PosStationApi.Str(f.Body, "deviceId") ?? DeviceIdOf(fp),
                fp, Now);
            // Rejects a confirmation with no owner, or one whose device id differs from the id
            // derived locally from the fingerprint.
            if (id.OwnerId.Length == 0 || id.DeviceId != DeviceIdOf(fp))
                return StationStep.Fail("bad_reply", f);
            // Any grant from before this pairing is dropped along with the old identity.
            _grant = null;
            _state = _state with { Identity = id };
            Save();
            return StationStep.Done;
        }
        finally
        {
            _gate.Release();
            // Fires on every exit once the gate is held, including failures and the idempotent
            // path.
            Changed?.Invoke();
        }
    }

    // ---------- sessione staff ----------

    /// <summary>Login staff: challenge firmata con la chiave del device e PIN.</summary>
    public async Task<StationStep> SignInAsync(string actorId, string pin,
        CancellationToken ct = default)
    {
        var id = _state.Identity;
        if (id == null) return StationStep.Fail("unknown_device");
        var key = Key();
        if (key == null) return StationStep.Fail("no_key");

        var (ch, challenge) = await _api.ChallengeAsync(id.DeviceId, ct).ConfigureAwait(false);
        // Forget clears the identity when the server says the device is revoked or unknown.
        if (challenge == null) return Forget(ch);
        var req = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["v"] = 1L,
            ["purpose"] = "session.open",
            ["ownerId"] = id.OwnerId,
            ["locationId"] = id.LocationId,
            ["stationId"] = id.StationId,
            ["deviceId"] = id.DeviceId,
            ["actorId"] = actorId,
            ["challenge"] = challenge,
            ["iat"] = Now,
        };
        req["sig"] = Sign(key, req);
        var r = await _api.OpenSessionAsync(Jcs.Canonical(req), pin, ct).ConfigureAwait(false);
        // Success needs both an ok reply and a grant object in the body.
        if (!r.Ok || !(r.Body?["grant"] is JsonObject gjo)) return Forget(r);
        // Missing fields default to empty or 0; an expiresAt of 0 makes Grant return null at once.
        // Null or empty scope entries are dropped.
        _grant = new StationGrant(
            PosStationApi.Str(gjo, "grantId") ?? "",
            PosStationApi.Long(gjo, "grantEpoch") ?? 0,
            PosStationApi.Str(gjo, "actorId") ?? actorId,
            gjo["scopes"] is JsonArray sc
                ? sc.Select(x => x?.GetValue<string>() ?? "").Where(s => s.Length > 0).ToList()
                : new List<string>(),
            PosStationApi.Long(gjo, "expiresAt") ?? 0);
        // Raised only on success here; the failure path lets Forget decide whether to raise it.
        Changed?.Invoke();
        return StationStep.Done;
    }

    public async Task<StationStep> SignOutAsync(CancellationToken ct = default)
    {
        var id = _state.Identity;
        var g = _grant;
        var key = Key();
        // Reads _grant, not Grant, so an expired grant is still closed on the server; with nothing
        // to close, only the local grant is dropped.
        if (id == null || g == null || key == null) { _grant = null; return StationStep.Done; }
        var req = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["v"] = 1L,
            ["purpose"] = "session.close",
            ["ownerId"] = id.OwnerId,
            ["locationId"] = id.LocationId,
            ["stationId"] = id.StationId,
            ["deviceId"] = id.DeviceId,
            ["grantId"] = g.GrantId,
            ["iat"] = Now,
        };
        req["sig"] = Sign(key, req);
        var r = await _api.CloseSessionAsync(Jcs.Canonical(req), ct).ConfigureAwait(false);
        // The local grant is discarded whatever the server answered.
        _grant = null;
        Changed?.Invoke();
        // Only a transport failure counts as an error: a refusal from a reachable server (Ok
        // false, Transport false) still returns Done.
        return r.Ok || !r.Transport ? StationStep.Done : StationStep.Fail(r.Code ?? "unreachable", r);
    }

    // ---------- richieste staff one-shot (anagrafiche) ----------

    /// <summary>Request staff firmata con il grant e la chiave del device.</summary>
    public byte[]? StaffRequest(string purpose, IDictionary<string, object?> parameters)
    {
        var id = _state.Identity;
        // Uses Grant, so an expired grant makes the request null.
        var g = Grant;
        var key = Key();
        if (id == null || g == null || key == null) return null;
        var req = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["v"] = 1L,
            ["purpose"] = purpose,
            ["ownerId"] = id.OwnerId,
            ["locationId"] = id.LocationId,
            ["stationId"] = id.StationId,
            ["deviceId"] = id.DeviceId,
            ["actorId"] = g.ActorId,
            ["grantId"] = g.GrantId,
            ["grantEpoch"] = g.GrantEpoch,
            ["iat"] = Now,
        };
        // Parameters are copied after the base fields and can overwrite any of them, including
        // purpose; a "sig" parameter is ignored by Sign and then replaced.
        foreach (var (k, v) in parameters) req[k] = v;
        req["sig"] = Sign(key, req);
        return Jcs.Canonical(req);
    }

    private StationStep Forget(StationReply r)
    {
        // Only these two codes erase the identity; any other failure keeps it.
        if (r.Code is "device_revoked" or "unknown_device")
        {
            _grant = null;
            _state = _state with { Identity = null };
            Save();
            Changed?.Invoke();
        }
        // Without a server code, the result is unreachable for transport failures and failed
        // otherwise.
        return StationStep.Fail(r.Code ?? (r.Transport ? "unreachable" : "failed"), r);
    }

    // ---------- comandi firmati ----------

    /// <summary>Accoda un comando firmato: durevole PRIMA della trasmissione,
    /// così un riavvio della stazione riprende ai soli operation id aperti.</summary>
    public StationOutgoing? Prepare(string kind, string entityId,
        IDictionary<string, object?> payload, long authorityEpoch,
        long? expectedRevision = null, long? expiresAt = null)
    {
        var id = _state.Identity;
        var g = Grant;
        var key = Key();
        if (id == null || g == null || key == null) return null;
        var env = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["v"] = 1L,
            ["ownerId"] = id.OwnerId,
            ["locationId"] = id.LocationId,
            ["stationId"] = id.StationId,
            ["authorityEpoch"] = authorityEpoch,
            ["deviceId"] = id.DeviceId,
            ["actorId"] = g.ActorId,
            ["grantId"] = g.GrantId,
            ["grantEpoch"] = g.GrantEpoch,
            ["opId"] = NewOpId(),
            ["kind"] = kind,
            ["entityId"] = entityId,
            ["payload"] = new Dictionary<string, object?>(payload, StringComparer.Ordinal),
            ["payloadHash"] = PayloadHash(payload),
            ["createdAt"] = Now,
        };
        if (expectedRevision is { } er) env["expectedRevision"] = er;
        if (expiresAt is { } ex) env["expiresAt"] = ex;
        env["sig"] = Sign(key, env);
        // Starts Pending with an empty code and no revision; the envelope string is the exact
        // canonical text that was signed.
        var item = new StationOutgoing((string)env["opId"]!, kind, entityId,
            Jcs.CanonicalString(env), Now, StationOutgoing.Pending, "", null);
        lock (_sync)
            _state = _state with { Outbox = new[] { item }.Concat(_state.Outbox).ToArray() };
        // Written to disk before returning, so the command survives a restart even if SendAsync
        // never runs.
        Save();
        Changed?.Invoke();
        return item;
    }

    /// <summary>Trasmette un envelope; un errore di trasporto lo lascia aperto.</summary>
    public async Task<StationOutgoing> SendAsync(StationOutgoing item,
        CancellationToken ct = default)
    {
        // Sends the stored canonical string as UTF-8 bytes, byte for byte what was signed.
        var r = await _api.CommandAsync(Encoding.UTF8.GetBytes(item.Envelope), ct)
            .ConfigureAwait(false);
        return Settle(item, r);
    }

    /// <summary>Riconcilia i comandi aperti dopo riavvio o rientro in rete.</summary>
    public async Task ResumeAsync(CancellationToken ct = default)
    {
        // Iterates a snapshot, because Close and Rebind replace _state during the loop.
        foreach (var open in _state.Outbox.Where(o => o.Open).ToList())
        {
            var (o, outcome) = await _api.OutcomeAsync(open.OpId, ct).ConfigureAwait(false);
            // Any known outcome closes the command with the server's status, code and revision.
            if (outcome != null) Close(open, outcome.Status, outcome.Code, outcome.Revision);
            else if (o.Code == "unknown_entity" && Grant != null)
            {
                // Comando sconosciuto al server: rifirmato col grant di sessione
                // vivo sotto lo STESSO opId e ritrasmesso.
                var fresh = Rebind(open);
                // Rebind returns the item unchanged when it already carries the current grant id,
                // so it is resent as is; any other reply leaves the command open for the next
                // resume.
                if (fresh != null) await SendAsync(fresh, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>Rifirma un comando aperto con il grant corrente, stesso opId.
    /// Null se non si può firmare.</summary>
    private StationOutgoing? Rebind(StationOutgoing item)
    {
        var g = Grant; var key = Key();
        if (g == null || key == null) return null;
        // Only an envelope that parses back to a dictionary can be re-signed.
        if (StrictJson.Parse(item.Envelope) is not Dictionary<string, object?> env) return null;
        if ((string?)env.GetValueOrDefault("grantId") == g.GrantId) return item;
        // The signature is removed and recomputed after the grant fields change, keeping opId and
        // all other fields.
        env.Remove("sig");
        env["actorId"] = g.ActorId;
        env["grantId"] = g.GrantId;
        env["grantEpoch"] = g.GrantEpoch;
        env["sig"] = Sign(key, env);
        var fresh = item with { Envelope = Jcs.CanonicalString(env) };
        lock (_sync)
            _state = _state with
            {
                Outbox = _state.Outbox.Select(o => o.OpId == item.OpId ? fresh : o).ToList(),
            };
        Save();
        return fresh;
    }

    private StationOutgoing Settle(StationOutgoing item, StationReply r)
    {
        // Transport errors and a retry status leave the command open, with nothing rewritten on
        // disk.
        if (r.Transport || r.Status == "retry") return item; // resta aperto
        var status = r.Status ?? "rejected";
        // Session problems drop the grant but keep the command open so it can be signed under a
        // later grant.
        if (r.Code is "grant_expired" or "grant_stale" or "staff_session_required")
        {
            _grant = null;
            Changed?.Invoke();
            return item;
        }
        // A revoked or unknown device also erases the identity before the command is closed with
        // the server status.
        if (r.Code is "device_revoked" or "unknown_device") Forget(r);
        return Close(item, status, r.Code, r.Body == null ? null
            : PosStationApi.Long(r.Body, "revision"));
    }

    private StationOutgoing Close(StationOutgoing item, string status, string? code,
        long? revision)
    {
        // Anything other than committed or conflict maps to rejected, including the default status
        // "rejected" used by Settle.
        var state = status switch
        {
            "committed" => "committed",
            "conflict" => "conflict",
            _ => "rejected",
        };
        var closed = item with { State = state, Code = code, Revision = revision };
        lock (_sync)
        {
            var all = _state.Outbox.Select(o => o.OpId == item.OpId ? closed : o).ToList();
            var open = all.Where(o => o.Open).ToList();
            // Because new commands are prepended, this keeps the 50 most recently created closed
            // entries, placed after all open ones; a 51st closed entry drops the oldest.
            var done = all.Where(o => !o.Open).Take(KeepClosed).ToList();
            _state = _state with { Outbox = open.Concat(done).ToArray() };
        }
        Save();
        Changed?.Invoke();
        return closed;
    }

    // ---------- helper crittografici ----------

    public static string KeyFpOf(EcJwk jwk)
    {
        // Hashes the DER SubjectPublicKeyInfo of the public key, so the fingerprint depends only
        // on the public part.
        using var pub = ECDsa.Create(EcKeys.PublicKey(jwk));
        return "sha256:" + B64u.Encode(SHA256.HashData(pub.ExportSubjectPublicKeyInfo()));
    }

    /// <summary>
    /// Takes the 22 characters after the "sha256:" prefix; a shorter fingerprint makes the range
    /// throw.
    /// </summary>
    public static string DeviceIdOf(string keyFp) =>
        "dv_" + keyFp["sha256:".Length..("sha256:".Length + 22)];

    /// <summary>Firma di un messaggio: tutte le coppie meno <c>sig</c>,
    /// canonicalizzate e firmate con la chiave del device.</summary>
    public static string Sign(IStationKey key, IDictionary<string, object?> obj)
    {
        var signed = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (var (k, v) in obj)
            if (k != "sig") signed[k] = v;
        // ES256 over the canonical bytes of every pair except sig, which is why Rebind and Prepare
        // can add sig afterwards.
        return B64u.Encode(key.SignEs256(Jcs.Canonical(signed)));
    }

    /// <summary>
    /// Lowercase hex here, unlike the base64url fingerprint from KeyFpOf.
    /// </summary>
    public static string PayloadHash(object? payload) =>
        "sha256:" + Convert.ToHexStringLower(SHA256.HashData(Jcs.Canonical(payload)));

    /// <summary>
    /// Version 7 GUIDs are time-ordered, so newer op ids sort after older ones.
    /// </summary>
    public static string NewOpId() => Guid.CreateVersion7().ToString("D");

    private static string Trim(string s, int max) => s.Length <= max ? s : s[..max];

    private static CompanionState Load(string file)
    {
        try
        {
            // An outbox deserialized as null is replaced with an empty array.
            if (File.Exists(file)
                && JsonSerializer.Deserialize<CompanionState>(
                    File.ReadAllText(file), PosStationApi.Json) is { } s)
                return s with { Outbox = s.Outbox ?? Array.Empty<StationOutgoing>() };
        }
        catch (Exception ex) when (ex is IOException or JsonException
            or UnauthorizedAccessException) { }
        // Only IO, JSON and access errors fall through to an empty state; other exceptions
        // propagate to the constructor.
        return new CompanionState(null, Array.Empty<StationOutgoing>());
    }

    private void Save()
    {
        lock (_sync)
        {
            CompanionState snapshot;
            // Snapshot taken under the lock, so the file matches one consistent state.
            snapshot = _state;
            Directory.CreateDirectory(Path.GetDirectoryName(_stateFile)!);
            var tmp = _stateFile + ".tmp";
            // Written to a temp file and flushed to disk before the move, so a crash never leaves
            // a half-written state file.
            using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(JsonSerializer.SerializeToUtf8Bytes(snapshot, PosStationApi.Json));
                fs.Flush(true);
            }
            // Replaces the previous state file in one move.
            File.Move(tmp, _stateFile, overwrite: true);
        }
    }
}
