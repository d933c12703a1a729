using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Host;

namespace Garvora.RemoteSession.Platform;

// The portable IRemoteHostFactory: creates a PlatformHost with freshly
// supplied ports and starts it.
public sealed class PlatformHostFactory(Func<RemoteHostPorts> ports) : IRemoteHostFactory
{
    public IRemoteHostHandle Start(RemoteSessionInfo session, string handle,
        Action<HostEvent> events)
    {
        // Each host gets its own set of ports and is already started when returned.
        var host = new PlatformHost(session, handle, ports(), events);
        host.Start();
        return host;
    }
}
