using Garvora.Sync;

namespace DravaTra.Autonomy;

/// <summary>Signs journaled commands with whichever station is active at the time; none active, no signature.</summary>
public sealed class PosStationCommandSigner(Func<PosStation?> active) : ICommandSigner
{
    public string? SignEnvelope(CommandRecord command) => active()?.Sign(command);
}
