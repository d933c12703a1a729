using Garvora.Core.Models;
using Garvora.Core.Signal;

namespace DravaTra.App.Session;

/// <summary>Wraps the session's product sink. A command submitted through it that
/// is reported via <see cref="Journaled"/> while still in flight is observed as
/// pending without blocking the registration; once the result arrives it is
/// observed, or reported as rejected if it had already been observed as pending.</summary>
public sealed class PosKitchenSignalTap : ISignalCommandSink
{
    private readonly ISignalCommandSink inner;
    private readonly Func<PosKitchenPrint> print;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<SignalCommand, byte> _own;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<SignalCommand, byte> _early;

    public PosKitchenSignalTap(ISignalCommandSink inner, Func<PosKitchenPrint> print)
    {
        this.inner = inner;
        this.print = print;
        // Reference equality keeps two equal-valued commands tracked separately.
        _own = new(ReferenceEqualityComparer.Instance);
        _early = new(ReferenceEqualityComparer.Instance);
    }

    /// <summary>The wrapped sink.</summary>
    public ISignalCommandSink Inner => inner;

    /// <summary>Reports a journaled command. Only a command currently being submitted
    /// through this tap is observed as pending, and only once.</summary>
    public void Journaled(SignalCommand command)
    {
        // Only a command that is in flight through this tap counts, and TryAdd lets each command
        // show as pending only once.
        if (!_own.ContainsKey(command) || !_early.TryAdd(command, 0))
            return;
        // Print errors are swallowed so they never stop the registration.
        try { print()?.Observe(command, new SignalResult(true, "pending")); }
        catch (Exception) { }
    }

    public async Task<SignalResult> SubmitAsync(SignalCommand command, CancellationToken ct = default)
    {
        // Marked before awaiting, so a Journaled call made during the inner submit sees the
        // command.
        _own[command] = 0;
        SignalResult result;
        try { result = await inner.SubmitAsync(command, ct).ConfigureAwait(false); }
        finally { _own.TryRemove(command, out _); }

        // If pending was already shown, a success needs no second observation, so only a failure
        // is reported, as rejected.
        var registeredBeforeResult = _early.TryRemove(command, out _);
        try
        {
            if (!registeredBeforeResult)
                print()?.Observe(command, result);
            else if (!result.Success)
                print()?.Rejected(command, result);
        }
        catch (Exception) { }
        return result;
    }
}
