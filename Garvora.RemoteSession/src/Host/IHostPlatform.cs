/*
 * Host-side platform surface: frame requests carry epoch, key flag and quality, snapshots are
 * pulled on demand, and commands report a Verdict via callback.
 */
using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Host;

/// <summary>宿主平台：取帧、取快照、执行命令。</summary>
public interface IHostPlatform
{
    void RequestFrame(int epoch, bool key, int quality);
    HostSnapshot Snapshot();
    void Execute(NativeCmd cmd, UiNode target, Action<Verdict> done);
    void StopCapture();
}
