using Garvora.UI.Localization;

namespace Garvora.UI.Input;

/// <summary>Texts of the ticket's blocks in one language.</summary>
public sealed class PosTicketBlockTexts
{
    private readonly string _lang;
    private PosTicketBlockTexts(string lang) => _lang = lang;

    public static PosTicketBlockTexts ForLocale(string? locale) => new(GarvoraLanguage.Key(locale));

    private string T(string key) => GarvoraStrings.Own.Get("PosTicket" + key, _lang);

    /// <summary>Tooltip of the lock mark on lines already sent to the kitchen.</summary>
    public string SentLock => T("SentLock");
    /// <summary>The guest chip of lines shared by the table.</summary>
    public string GuestShared => T("GuestShared");
    public string GuestAdd => T("GuestAdd");
    public string GuestBarHint => T("GuestBarHint");
    public string Tip => T("Tip");
    public string TipCustom => T("TipCustom");
    /// <summary>The send button of the ticket (save the order).</summary>
    public string Save => T("Save");
    public string Pay => T("Pay");
}
