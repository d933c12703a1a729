using Garvora.UI.Localization;

namespace DravaTra.Service.AdScreen;

/// <summary>Button words of the ad-screen console in the current UI language.</summary>
public static class PosAppText
{
    public static string AdScreenCommandClose => GarvoraLanguage.Current == "ru" ? "Закрыть" : "Close";

    public static string AdScreenCommandRefresh => GarvoraLanguage.Current == "ru" ? "Обновить" : "Refresh";
}
