/*
 * Same Execute shape as IHostPlatform, taking a native command, a target node and a verdict
 * callback.
 */
using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Platform;

/// <summary>注入边：在目标节点上执行原生命令，结果经回调返回。</summary>
public interface ICommandSink
{
    void Execute(NativeCmd cmd, UiNode target, Action<Verdict> done);
}
