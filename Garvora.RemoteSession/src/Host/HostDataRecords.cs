using System;

namespace Garvora.RemoteSession.Host;

/// <summary>一帧待发送的编码瓦片</summary>
public sealed record EncodedTile(int X, int Y, int W, int H, string Type, byte[] Bytes);

/// <summary>安全区内边距</summary>
public sealed record Insets(int Top, int Right, int Bottom, int Left);
