/*
 * Per-app tag lookups: the app name, its deny screens, and a tag's deny reason, deny screen and
 * privacy flag.
 */
namespace Garvora.RemoteSession.Platform;

/// <summary>应用标记：拒持界面与私密判定。</summary>
public interface IRemoteMarks
{
    string App { get; }
    IReadOnlyList<string> DenyScreens { get; }
    string DenyReason(string tag);
    bool IsPrivate(string tag);
    string DenyScreenOf(string tag);
}
