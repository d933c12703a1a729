using DravaTra.App.Session;

namespace DravaTra.App.Companions;

/// <summary>
/// Сборка модели и её данных из живой сессии (ТЗ16.6.3 §5).
/// </summary>
public static class PhoneHandoffSession
{
    /// <summary>Модель выдачи QR (ТЗ16.6.3 §5.1–5.3) на сессии этой кассы.</summary>
    public static PhoneHandoffModel Model(PosSession session)
    {
        var auth = session.Auth.Sessions;
        // Tokens are passed as delegates, so every approval reads the session's current tokens.
        var proof = new CloudPhoneLoginApprover(
            session.Auth.Http,
            ct => auth.BrandAsync(ct),
            ct => auth.CurrentIdTokenAsync(ct),
            ct => auth.CurrentAccessTokenAsync(ct));
        var flow = new PhoneHandoffFlow(
            session.StationApi,
            proof,
            () => session.Network.IsOnline(),
            (p, q) => session.Companions.Companion?.StaffRequest(p, q),
            session.Log);
        return new PhoneHandoffModel(
            session.StationApi,
            flow,
            loc => session.PrintDocs.WorkspaceId(loc),
            session.Log,
            stationChanged: () => _ = session.Companions.RefreshAsync());
    }

    /// <summary>Строка выдачи над QR (ТЗ16.6.3 §5.2–5.3).</summary>
    public static string StationLine(PosSession session, PhoneHandoffView v)
    {
        // Name order: a non-empty preference, then the computer name, then "POS".
        var name = session.Prefs.RegisterName is { Length: > 0 } n ? n : PosSession.ComputerName ?? "POS";
        var place = session.Location(v.StationLocationId)?.DisplayName ?? session.CurrentLocation?.DisplayName;
        // Name "Till 1" with place "Hall" gives "Till 1 · Hall"; a blank place gives "Till 1".
        return string.IsNullOrWhiteSpace(place) ? name : name + " · " + place;
    }

    /// <summary>
    /// Ссылка ручного кода (ТЗ16.6.3 §5.2) на админ-страницу бренда с языком сессии.
    /// </summary>
    public static string AdminUrl(PosSession session, string code) =>
        PhoneHandoffRules.AdminDeviceLoginUrl(session.Auth.Sessions.Brand.AdminWebBase, session.Locale, code);
}
