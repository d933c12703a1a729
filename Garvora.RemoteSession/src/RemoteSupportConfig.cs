using Garvora.RemoteSession.Platform;

namespace Garvora.RemoteSession;

/// <summary>
/// What a platform hands <see cref="RemoteSupport"/>: its marks, app version and platform name
/// (the host identity the operator sees), the UI dispatcher, and a factory for the window's
/// frame source, tree source and command sink (one set per hosted session).
/// </summary>
public sealed record RemoteSupportConfig(
    IRemoteMarks Marks,
    string Version,
    string Platform,
    IRemoteDispatcher Dispatcher,
    Func<(IFrameSource Frames, IUiTreeSource Tree, ICommandSink Commands)> Host);
