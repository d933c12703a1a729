/*
 * Supplies an optional window size, single captures, and a watch subscription that reports to host
 * signals.
 */
namespace Garvora.RemoteSession.Platform;

/// <summary>画面来源：窗口尺寸、截图与变化监视。</summary>
public interface IFrameSource
{
    (int Width, int Height)? WindowSize();
    WindowCapture Capture();
    IDisposable Watch(IHostSignals signals);
}
