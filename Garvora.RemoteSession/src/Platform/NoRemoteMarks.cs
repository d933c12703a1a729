/*
 * Implements IRemoteMarks with no restrictions: every tag lookup returns null or false, the
 * deny-screen list is empty, and only the given app name is kept.
 */
using System.Collections.Generic;

namespace Garvora.RemoteSession.Platform;

/// <summary>默认空注册表：不拒绝任何屏幕或控件，也不标记私有控件。</summary>
public sealed class NoRemoteMarks : IRemoteMarks
{
    public NoRemoteMarks(string app) { App = app; DenyScreens = System.Array.Empty<string>(); }
    public string App { get; }
    public IReadOnlyList<string> DenyScreens { get; }
    public string? DenyReason(string tag) => null;
    public bool IsPrivate(string tag) => false;
    public string? DenyScreenOf(string tag) => null;
}
