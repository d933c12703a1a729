namespace Garvora.UI.Automation;

/// <summary>
/// When a document prints by itself: for these order channels and pay methods (null: any), not for
/// digital receipts when <see cref="SkipIfDigital"/>, and after asking when <see cref="Ask"/>.
/// </summary>
public sealed record PrintDocAutoWhen(IReadOnlyList<string>? Channels, IReadOnlyList<string>? PayMethods, bool? SkipIfDigital, bool? Ask);
