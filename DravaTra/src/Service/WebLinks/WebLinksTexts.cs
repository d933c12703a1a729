/*
 * Holds every user-facing string of the web-links list and its editor as an init-only record. En
 * is the all-defaults instance; Ru sets each of the thirty-three properties, and ForLocale picks
 * one by MoneyTexts.IsRu. Some texts carry braced placeholders ({url}, {n}, {domain}) that Fill
 * substitutes through MoneyTexts.Fill, so each translation must keep the same keys.
 */
using DravaTra.Money;

namespace DravaTra.Service.WebLinks;

/// <summary>Texts of the location's web links. English by default; Russian built in.</summary>
public sealed record WebLinksTexts
{
    public string Cmd { get; init; } = "Web links";
    public string CmdHint { get; init; } = "Pages of this location that open in the browser.";
    public string Title { get; init; } = "Web links";
    public string Empty { get; init; } = "No links yet.";
    public string EmptyEditHint { get; init; } = "Add them under Set up.";
    public string Configure { get; init; } = "Set up links";
    public string Cancel { get; init; } = "Cancel";
    public string Opened { get; init; } = "Opened in the browser.";
    /// <summary>
    /// {url} stands for the address the browser failed to open.
    /// </summary>
    public string OpenFailed { get; init; } = "The browser did not open {url}.";
    public string Blocked { get; init; } = "This address is not on the allowed domains.";
    public string ReadFailed { get; init; } = "The links could not be read.";
    public string Offline { get; init; } = "No connection: the links are not available.";
    public string EditTitle { get; init; } = "Set up web links";
    public string DomainsLabel { get; init; } = "Allowed domains";
    /// <summary>
    /// Describes the rule in PosWebLinks.Reject: a host matches when it equals a domain or ends
    /// with a dot plus it, so shop.example.com passes for example.com but badexample.com does not.
    /// </summary>
    public string DomainsHint { get; init; } = "One domain per line, e.g. example.com. Links may open only these domains and their subdomains.";
    public string LinksLabel { get; init; } = "Links";
    public string LinkLabel { get; init; } = "Label";
    public string LinkUrl { get; init; } = "Address (https://…)";
    public string LabelHint { get; init; } = "Label";
    public string UrlHint { get; init; } = "https://…";
    public string AddLink { get; init; } = "Add link";
    public string Remove { get; init; } = "Remove";
    public string RemoveLink { get; init; } = "Remove link";
    /// <summary>
    /// {n} takes a link count; the rules cap a set at PosWebLinks.MaxLinks, twenty.
    /// </summary>
    public string LimitLinks { get; init; } = "At most {n} links.";
    public string Save { get; init; } = "Save";
    public string Saved { get; init; } = "The links are saved.";
    public string SaveFailed { get; init; } = "The links were not saved.";
    /// <summary>
    /// Matches the check that drops unlabelled links on read and rejects them on save, where a
    /// label of only spaces counts as none.
    /// </summary>
    public string ErrLabel { get; init; } = "Every link needs a label.";
    /// <summary>
    /// The four Err texts from here are lowercase fragments without a full stop, one for each
    /// PosLinkReject value: Invalid, NotHttps, Credentials and DomainNotAllowed, in that order.
    /// </summary>
    public string ErrInvalid { get; init; } = "not a web address";
    public string ErrNotHttps { get; init; } = "only https:// addresses";
    public string ErrCredentials { get; init; } = "no user name or password in the address";
    public string ErrDomain { get; init; } = "the domain is not allowed";
    /// <summary>
    /// {domain} takes an entry as typed, the form in which ParseDomainsInput returns entries that
    /// are not host names.
    /// </summary>
    public string ErrDomainBad { get; init; } = "Not a domain: {domain}";

    public static WebLinksTexts En { get; } = new();

    public static WebLinksTexts Ru { get; } = new()
    {
        Cmd = "Веб-ссылки", CmdHint = "Страницы точки, которые открываются в браузере.", Title = "Веб-ссылки",
        Empty = "Ссылок пока нет.", EmptyEditHint = "Добавьте их в настройке.", Configure = "Настроить ссылки", Cancel = "Отмена",
        Opened = "Открыто в браузере.", OpenFailed = "Браузер не открыл {url}.", Blocked = "Этого адреса нет среди разрешённых доменов.",
        ReadFailed = "Ссылки не прочитались.", Offline = "Нет связи: ссылки недоступны.", EditTitle = "Настройка веб-ссылок",
        DomainsLabel = "Разрешённые домены",
        DomainsHint = "По домену в строке, например example.com. Ссылки открывают только эти домены и их поддомены.",
        LinksLabel = "Ссылки", LinkLabel = "Название", LinkUrl = "Адрес (https://…)", LabelHint = "Название", UrlHint = "https://…",
        AddLink = "Добавить ссылку", Remove = "Убрать", RemoveLink = "Убрать ссылку", LimitLinks = "Не больше {n} ссылок.",
        Save = "Сохранить", Saved = "Ссылки сохранены.", SaveFailed = "Ссылки не сохранились.", ErrLabel = "У каждой ссылки нужно название.",
        ErrInvalid = "это не веб-адрес", ErrNotHttps = "только адреса https://", ErrCredentials = "без имени и пароля в адресе",
        ErrDomain = "домен не разрешён", ErrDomainBad = "Не домен: {domain}",
    };

    /// <summary>
    /// Any locale for which MoneyTexts.IsRu is false gets the English texts.
    /// </summary>
    public static WebLinksTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Takes one key and value per call, so a template with several placeholders needs one call per
    /// key.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
