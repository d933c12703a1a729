using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using Garvora.Device;
using Garvora.Device.Bridge;

namespace DravaTra.Card;

/// <summary>
/// Pairing with a bridge on the local network in two steps: the bridge's certificate is read over TLS and shown
/// to the cashier (<see cref="Start"/>); only when the cashier says it matches the bridge's screen is the PIN sent,
/// pinned to that certificate (<see cref="Confirm"/>). A certificate change met by the current pairing shows in
/// <see cref="LanPairState.CertChanged"/> until a new pairing replaces it.
/// </summary>
public sealed class LanPairFlow<T>
{
    private readonly Func<T> _current;
    private readonly Func<T, string?> _fingerprintOf;
    private readonly Action<T> _apply;
    private readonly Func<string, int, string, string, Task<LanPairOutcome<T>>> _pair;

    public LanPairFlow(Func<T> current, Func<T, string?> fingerprintOf, Action<T> apply,
        Func<string, int, string, string, Task<LanPairOutcome<T>>> pair)
    {
        _current = current;
        _fingerprintOf = fingerprintOf;
        _apply = apply;
        _pair = pair;
        LanCertWatch.Default.Changed.Changed += _ => State.Value = State.Value with { CertChanged = CertChange() };
        State.Value = LanPairState.Idle with { CertChanged = CertChange() };
    }

    public StateCell<LanPairState> State { get; } = new(LanPairState.Idle);

    /// <summary>Reads the certificate of <paramref name="host"/>:<paramref name="port"/> and waits for the cashier's comparison.</summary>
    public async Task Start(string host, int port, string pin)
    {
        if (State.Value.Busy) return;
        State.Value = State.Value with { Busy = true, Confirm = null, Error = null };
        var (fingerprint, error) = await PresentedAsync(host, port).ConfigureAwait(false);
        State.Value = fingerprint is null
            ? State.Value with { Busy = false, Error = error }
            : State.Value with { Busy = false, Confirm = new LanPairConfirm(host, port, pin, fingerprint) };
    }

    /// <summary>The cashier's answer: a match sends the PIN pinned to the shown certificate; a mismatch stops.</summary>
    public async Task Confirm(bool matches)
    {
        if (State.Value is not { Busy: false, Confirm: { } c }) return;
        if (!matches)
        {
            State.Value = State.Value with { Confirm = null, Error = LanPairError.FingerprintRejected };
            return;
        }
        State.Value = State.Value with { Busy = true, Error = null };
        var outcome = await _pair(c.Host, c.Port, c.Pin, c.Fingerprint).ConfigureAwait(false);
        if (outcome is LanPairOutcome<T>.Success ok)
        {
            if (LanCertWatch.Default.Changed.Value is { } seen && Same(seen.Pinned, _fingerprintOf(_current())))
                LanCertWatch.Default.Changed.Value = null;
            _apply(ok.Pair);
            State.Value = LanPairState.Idle with { CertChanged = CertChange() };
            return;
        }
        State.Value = State.Value with { Busy = false, Confirm = null, Error = ErrorOf(outcome) };
    }

    /// <summary>Forgets a pairing in progress and its error.</summary>
    public void Reset() => State.Value = LanPairState.Idle with { CertChanged = CertChange() };

    /// <summary>The error a failed pairing shows.</summary>
    public static LanPairError ErrorOf(LanPairOutcome<T> outcome) => outcome switch
    {
        LanPairOutcome<T>.InvalidPin => LanPairError.InvalidPin,
        LanPairOutcome<T>.RateLimited => LanPairError.RateLimited,
        LanPairOutcome<T>.FingerprintChanged { Abandoned: null } => LanPairError.FingerprintChanged,
        LanPairOutcome<T>.FingerprintChanged { Abandoned: true } => LanPairError.EchoAbandoned,
        LanPairOutcome<T>.FingerprintChanged => LanPairError.EchoDepartedFromDevice,
        LanPairOutcome<T>.Failed { Reason: "HTTP 404" or "HTTP 405" or "HTTP 426" } => LanPairError.IncompatibleVersion,
        LanPairOutcome<T>.Failed f when f.Reason.StartsWith("HTTP ", StringComparison.Ordinal) || f.Reason == "no token in response"
            => LanPairError.BadReply,
        _ => LanPairError.Network,
    };

    private LanCertChange? CertChange() =>
        LanCertWatch.Default.Changed.Value is { } seen && Same(seen.Pinned, _fingerprintOf(_current())) ? seen : null;

    private static bool Same(string a, string? b) => b is not null && LanTls.Normalize(a) == LanTls.Normalize(b);

    /// <summary>The SHA-256 of the certificate the bridge presents; an error when it cannot be reached or speaks no TLS.</summary>
    private static async Task<(string? Fingerprint, LanPairError Error)> PresentedAsync(string host, int port)
    {
        using var budget = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        try
        {
            using var tcp = new TcpClient();
            await tcp.ConnectAsync(host, port, budget.Token).ConfigureAwait(false);
            string? seen = null;
            await using var tls = new SslStream(tcp.GetStream(), false, (_, cert, _, _) =>
            {
                if (cert is not null) seen = Convert.ToHexString(SHA256.HashData(cert.GetRawCertData()));
                return cert is not null;
            });
            await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = host }, budget.Token).ConfigureAwait(false);
            return seen is null ? (null, LanPairError.NoSecureLink) : (seen, default);
        }
        catch (Exception ex) when (ex is AuthenticationException or IOException)
        {
            return (null, LanPairError.NoSecureLink);
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException)
        {
            return (null, LanPairError.Network);
        }
    }
}
