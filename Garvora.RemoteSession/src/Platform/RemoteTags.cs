/*
 * Holds the AutomationId strings for the host's own remote-support controls, each built as Prefix
 * plus a suffix, so IsOwnUi recognises all of them by prefix alone.
 */
using System;

namespace Garvora.RemoteSession.Platform;

/// <summary>受控端自绘控件的 AutomationId 保留字。<see cref="Prefix"/> 是唯一真相源：
/// 任何探针 / 分类器用它识别"遥控自己的 UI"，绝不引用具体控件名（车会换）。</summary>
public static class RemoteTags
{
    public const string Prefix = "remote-support";
    public const string Block = Prefix + "-block";
    public const string Code = Prefix + "-code";
    public const string Allow = Prefix + "-allow";
    public const string Cancel = Prefix + "-cancel";
    public const string Extend = Prefix + "-extend";
    public const string Status = Prefix + "-status";
    public const string Indicator = Prefix + "-indicator";
    public const string IndicatorCancel = Prefix + "-indicator-cancel";
    public const string Request = Prefix + "-request";
    public const string RequestAccept = Prefix + "-request-accept";
    public const string RequestDecline = Prefix + "-request-decline";

    /// <summary>
    /// Ordinal, case-sensitive check on the start of the tag, so any tag beginning with Prefix
    /// counts, listed here or not.
    /// </summary>
    public static bool IsOwnUi(string tag) => tag.StartsWith(Prefix, StringComparison.Ordinal);
}
