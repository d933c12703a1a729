/*
 * Outgoing envelope queue with a priority flag, backlog metrics in bytes and age, and a drop call
 * keyed by epoch.
 */
using System.Text.Json.Nodes;

namespace Garvora.RemoteSession.Host;

/// <summary>宿主出队：发送信封并报告积压。</summary>
public interface IHostOut
{
    void Send(JsonObject env, bool priority);
    int BacklogBytes();
    long BacklogAgeMs();
    void DropBefore(int epoch);
}
