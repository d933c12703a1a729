using Garvora.Core.Models;

namespace Garvora.Core.Signal;

/// <summary>Accepts signal commands (journal, cloud, or a guard in front of them).</summary>
public interface ISignalCommandSink
{
    Task<SignalResult> SubmitAsync(SignalCommand command, CancellationToken ct = default);
}
