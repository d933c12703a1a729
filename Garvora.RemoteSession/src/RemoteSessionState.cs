/*
 * Session state kinds, plus the factory that starts a host for a session with an event callback
 * and the handle used to stop it or update its expiry.
 */
namespace Garvora.RemoteSession;

public enum RemoteStateKind { Idle, Starting, Offering, Hosting, Ended, Failed, ControlDenied }

// 注入边界：宿主工厂与宿主句柄。
public interface IRemoteHostFactory
{
    IRemoteHostHandle Start(Coordinator.RemoteSessionInfo session, string handle,
                            Action<Host.HostEvent> events);
}

public interface IRemoteHostHandle
{
    void Stop(string reason);
    void OnExpiresAt(long expiresAt);    // 租约更新
}
