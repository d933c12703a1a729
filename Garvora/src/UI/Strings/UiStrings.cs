/*
 * Supplies the toolkit's shared button, settings, sign-in and PIN-prompt texts, each looked up by
 * a key equal to its property name in the current UI language at the moment of access. Lookups go
 * through the registered app tables before Garvora's own catalogue, unlike the per-language string
 * classes that read only the own catalogue. Properties that take a parameter fill one named
 * placeholder with it.
 */
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Shared UI texts of the toolkit, looked up by key through <see cref="GarvoraStrings"/>, so the app's catalogue words them first.</summary>
public static class UiStrings
{
    /// <summary>
    /// No prefix is added, so a missing key is shown as the bare key, for example "PosPinSubmit".
    /// </summary>
    private static string T(string key) => GarvoraStrings.Get(key);
    /// <summary>
    /// The value is converted with the current UI culture, so a number follows that language's
    /// format; a text without the placeholder ignores the value.
    /// </summary>
    private static string F(string key, string name, object value) => GarvoraStrings.Format(key, (name, value));

    public static string Ok => T("Ok");
    public static string Cancel => T("Cancel");
    public static string Close => T("Close");
    public static string Yes => T("Yes");
    public static string No => T("No");
    public static string LanguageTitle => T("LanguageTitle");
    public static string LanguageSystem => T("LanguageSystem");
    public static string LanguageHint => T("LanguageHint");
    public static string ThemeTitle => T("ThemeTitle");
    public static string ThemeSystem => T("ThemeSystem");
    public static string ThemeLight => T("ThemeLight");
    public static string ThemeDark => T("ThemeDark");
    public static string SizeTitle => T("SizeTitle");
    public static string SizeNormal => T("SizeNormal");
    public static string SizeLarger => T("SizeLarger");
    public static string StaffNoLocations => T("StaffNoLocations");
    public static string StaffLocationsFailed => T("StaffLocationsFailed");
    public static string PosCancel => T("PosCancel");
    public static string PosPinSubmit => T("PosPinSubmit");
    public static string PosPinInputPlaceholder => T("PosPinInputPlaceholder");
    public static string PosPinSwitchTitle => T("PosPinSwitchTitle");
    public static string PosPinSwitchHint => T("PosPinSwitchHint");
    public static string PosPinApproveTitle => T("PosPinApproveTitle");
    public static string PosPinApproveHintVoid => T("PosPinApproveHintVoid");
    /// <summary>
    /// The detail appears where the text places {detail}; the refund and debt hints below follow
    /// the same pattern.
    /// </summary>
    public static string PosPinApproveHintDiscount(object detail) => F("PosPinApproveHintDiscount", "detail", detail);
    public static string PosPinApproveHintRefund(object detail) => F("PosPinApproveHintRefund", "detail", detail);
    public static string StoredValuePinApproveHintDebt(object detail) => F("StoredValuePinApproveHintDebt", "detail", detail);
    public static string PosRegisterPinHint => T("PosRegisterPinHint");
    public static string BarcodeBindPinHint => T("BarcodeBindPinHint");
    public static string ServiceBadgeHint => T("ServiceBadgeHint");
    public static string ServiceManageBtn => T("ServiceManageBtn");
    public static string ServiceMenuPeriodPinHint => T("ServiceMenuPeriodPinHint");
    public static string ServiceItemEditPinHint(object name) => F("ServiceItemEditPinHint", "name", name);
}
