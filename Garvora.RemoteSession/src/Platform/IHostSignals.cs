/*
 * Callbacks for a dirty signal, hidden-state changes and client input.
 */
namespace Garvora.RemoteSession.Platform;

/// <summary>平台向宿主报告的信号。</summary>
public interface IHostSignals
{
    void Dirty();
    void Hidden(bool hidden);
    void ClientInput();
}
