/*
 * Posts actions and starts periodic timer ticks; starting a timer returns an IDisposable handle.
 */
namespace Garvora.RemoteSession.Platform;

/// <summary>调度器：投递动作与定时器。</summary>
public interface IRemoteDispatcher
{
    void Post(Action action);
    IDisposable StartTimer(TimeSpan period, Action tick);
}
