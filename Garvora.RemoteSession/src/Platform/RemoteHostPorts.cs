using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Transport;

namespace Garvora.RemoteSession.Platform;

/// <summary>
/// Everything that differs between platforms, handed to
/// <see cref="RemoteHost"/> as one grouped value:
///
/// - the sensors (<see cref="Frames"/>, <see cref="Tree"/>);
/// - the actuators (<see cref="Commands"/>, <see cref="Dispatcher"/>) and
///   the optional <see cref="Marks"/>;
/// - the environment the wire needs threads and a clock from
///   (<see cref="Sockets"/>, <see cref="Now"/>, <see cref="Background"/>)
///   plus the relay <see cref="Endpoints"/>;
/// - <see cref="WallNow"/>: epoch seconds, kept apart from the
///   monotonic <see cref="Now"/>.
/// </summary>
public sealed record RemoteHostPorts(
    IFrameSource Frames,
    IUiTreeSource Tree,
    ICommandSink Commands,
    IRemoteMarks? Marks,
    IRemoteDispatcher Dispatcher,
    RemoteEndpoints Endpoints)
{
    /// <summary>
    /// A fresh socket per connection attempt.
    /// </summary>
    public required Func<IRsSocket> Sockets { get; init; }

    /// <summary>
    /// A monotonic clock.
    /// </summary>
    public required Func<long> Now { get; init; }

    /// <summary>
    /// Wall-clock epoch seconds.
    /// </summary>
    public required Func<long> WallNow { get; init; }

    /// <summary>
    /// Queue a closure onto the host's background strand. The returned
    /// task completes once the closure is done.
    /// </summary>
    public required Func<Action, Task> Background { get; init; }
}
