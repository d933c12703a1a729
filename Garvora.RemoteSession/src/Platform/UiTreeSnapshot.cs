using System.Collections.Generic;
using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Platform;

/// <summary>一帧屏幕树 + 遮罩：包 drawer/Embedded 共用核心分析一份。<see cref="Masks"/> 是墙上显示真实归一化屏幕矩形；
/// 被遮挡时 <see cref="Nodes"/> 会丢掉（会话只用树选盲打目标）。</summary>
public sealed record UiTreeSnapshot(
    IReadOnlyList<UiNode> Nodes,
    IReadOnlyList<Box> Masks,
    string Screen,
    string Focus,
    bool AtRoot,
    bool Secure = false);
