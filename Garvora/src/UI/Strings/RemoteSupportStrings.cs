/*
 * Supplies the remote-support texts in whatever the UI language is at the moment of access. Every
 * member builds its key with the "RemoteSupport" prefix and asks the registered tables, newest
 * first, before Garvora's own catalogue. Plain texts go through T; texts with one named
 * placeholder go through F, which fills it with the caller's value. Nothing is cached, so a
 * language change shows up on the next read.
 */
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of the remote-support block, the colleague request and the session indicator.</summary>
public static class RemoteSupportStrings
{
    /// <summary>
    /// A key that no table has comes back as the prefixed key, for example "RemoteSupportHint", so
    /// the gap is visible on screen.
    /// </summary>
    private static string T(string key) => GarvoraStrings.Get("RemoteSupport" + key);
    /// <summary>
    /// The value is written in the current UI culture; when the text has no {name} token, the value
    /// is dropped and the text is returned as it is.
    /// </summary>
    private static string F(string key, string name, object value) => GarvoraStrings.Format("RemoteSupport" + key, (name, value));

    /// <summary>
    /// The property's "Support" prefix is not part of the key: this reads "RemoteSupportTitle".
    /// </summary>
    public static string SupportTitle => T("Title");
    public static string SupportHint => T("Hint");
    public static string SupportAllow => T("Allow");
    public static string SupportCancel => T("Cancel");
    public static string SupportOk => T("Ok");
    public static string SupportExtend => T("Extend");
    public static string SupportStarting => T("Starting");
    public static string SupportCodeLabel => T("CodeLabel");
    public static string SupportScopeRead => T("ScopeRead");
    public static string SupportScopeManage => T("ScopeManage");
    public static string SupportOperatorUnknown => T("OperatorUnknown");
    public static string SupportOperatorGarvora(object who) => F("OperatorGarvora", "who", who);
    public static string SupportWaiting(object left) => F("Waiting", "left", left);
    public static string SupportActive(object who) => F("Active", "who", who);
    public static string SupportLeft(object left) => F("Left", "left", left);
    public static string SupportIndicator(object who) => F("Indicator", "who", who);
    public static string SupportIndicatorPaused(object who) => F("IndicatorPaused", "who", who);
    public static string SupportEndOperator => T("EndOperator");
    public static string SupportEndExpired => T("EndExpired");
    public static string SupportEndOfferExpired => T("EndOfferExpired");
    public static string SupportEndRevoked => T("EndRevoked");
    public static string SupportEndClientCancel => T("EndClientCancel");
    public static string SupportEndOther => T("EndOther");
    public static string SupportFailBusy => T("FailBusy");
    public static string SupportFailNetwork => T("FailNetwork");
    public static string SupportFailSignin => T("FailSignin");
    public static string SupportFailRequestGone => T("FailRequestGone");
    public static string SupportFailOther => T("FailOther");
    public static string RequestTitle => T("RequestTitle");
    public static string RequestText(object who) => F("RequestText", "who", who);
    public static string RequestTextSelf => T("RequestTextSelf");
    public static string RequestColleague => T("RequestColleague");
    public static string RequestAccept => T("RequestAccept");
    public static string RequestDecline => T("RequestDecline");
    public static string RequestLeft(object left) => F("RequestLeft", "left", left);
}
