using System.Security.Cryptography;
using System.Text;
using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Models;

namespace Garvora.Core.Support;

/// <summary>
/// Правила электронной копии чека: какой контакт принят, куда и когда её можно отправить, ключ
/// операции отправки и как показывать адрес.
/// </summary>
public static class ReceiptSendRules
{
    /// <summary>Сколько раз сервер отправит один чек на e-mail.</summary>
    public const int EmailMax = 5;
    /// <summary>Сколько раз сервер отправит один чек по SMS.</summary>
    public const int SmsMax = 3;

    /// <summary>Телефонные коды стран, где номер набирают без «+»; RU и KZ понимают и «8» в начале.</summary>
    private static readonly Dictionary<string, string> CallingCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["RU"] = "7", ["KZ"] = "7", ["BY"] = "375", ["UA"] = "380", ["GE"] = "995", ["AM"] = "374", ["AZ"] = "994",
        ["UZ"] = "998", ["KG"] = "996", ["TJ"] = "992", ["MD"] = "373", ["TR"] = "90", ["US"] = "1", ["CA"] = "1",
        ["GB"] = "44", ["DE"] = "49", ["PL"] = "48",
    };

    /// <summary>SMS отправляет только российский контур бренда (там шлюз SMS).</summary>
    public static bool SmsAvailable(bool russianCircuit) => russianCircuit;

    /// <summary>Точка в России (код страны <c>RU</c>): там чек покупателю шлёт ОФД через кассу.</summary>
    public static bool IsRu(string? country) => string.Equals(country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Контакт из набранного текста: с «@» — e-mail (в нижнем регистре), иначе телефон в E.164.
    /// Номер без «+» (или «00») дополняется кодом страны точки; неизвестна страна — номер не принят.
    /// Null — текст не похож ни на адрес, ни на номер.
    /// </summary>
    public static ReceiptContact? Parse(string? text, string? country)
    {
        var s = text?.Trim() ?? "";
        if (s.Length == 0) return null;
        return s.Contains('@') ? Email(s) : Phone(s, country);
    }

    /// <summary>«Без бумаги» — только в России и только если касса это умеет.</summary>
    public static bool PaperlessSupported(ReceiptContactCaps? caps, bool ru) => ru && caps is { PaperlessSupported: true };

    /// <summary>
    /// Предлагать ли кнопки отправки копии на экране оплаты: секция контакта показана, и чек не уходит
    /// «без бумаги» в России — тогда его доставляет ОФД, своя копия не нужна.
    /// </summary>
    public static bool OfferedSend(bool shown, bool paperless, bool isRu, string? country) =>
        shown && !(paperless && (isRu || IsRu(country)));

    /// <summary>
    /// Предлагать ли покупателю ввести контакт для чека: секция показана, и касса работает у стойки
    /// (покупатель рядом) или у устройства выключен принтер (бумажного чека не будет).
    /// </summary>
    public static bool DevicePromptOffered(PosServiceMode mode, bool shown, bool printerOff) =>
        shown && (printerOff || mode == PosServiceMode.Counter);

    /// <summary>Копию можно отправить: чек продажи или возврата уже в реестре (не ждёт синхронизации) и не аннулирован.</summary>
    public static bool Sendable(Receipt? receipt) =>
        receipt is { Pending: not true, Void: null, Type: "sale" or "refund" } r && r.Id.Length > 0;

    /// <summary>Имя канала на проводе.</summary>
    public static string Wire(ReceiptSendChannel channel) => channel switch
    {
        ReceiptSendChannel.Email => "email",
        ReceiptSendChannel.Sms => "sms",
        _ => "link",
    };

    /// <summary>
    /// Ключ операции отправки: один и тот же для чека, канала, контакта и номера попытки — повтор после
    /// сбоя сервер не отправит дважды. Контакт входит в ключ только хэшем.
    /// </summary>
    public static string OpId(string receiptId, ReceiptSendChannel channel, string contact, int attempt)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(contact.Trim().ToLowerInvariant()));
        return $"rs_{receiptId}_{Wire(channel)}_{Convert.ToHexStringLower(hash, 0, 5)}_{attempt}";
    }

    /// <summary>Адрес для показа: у e-mail — первая буква имени и домен, у телефона — первые три и последние два знака.</summary>
    public static string Mask(ReceiptContact contact)
    {
        var v = contact.Value;
        if (contact.Kind == ReceiptContactKind.Email)
        {
            var at = v.IndexOf('@');
            return at <= 0 ? v : v[0] + new string('*', Math.Max(2, at - 1)) + v[at..];
        }
        return v.Length <= 5 ? v : v[..3] + new string('*', v.Length - 5) + v[^2..];
    }

    /// <summary>Сколько раз один чек можно отправить по каналу; у ссылки предела нет.</summary>
    public static int SendMax(ReceiptSendChannel channel) => channel switch
    {
        ReceiptSendChannel.Email => EmailMax,
        ReceiptSendChannel.Sms => SmsMax,
        _ => int.MaxValue,
    };

    private static ReceiptContact? Email(string s)
    {
        var at = s.IndexOf('@');
        if (s.Length > 254 || at != s.LastIndexOf('@') || at is < 1 or > 64 || s.Any(char.IsWhiteSpace)) return null;
        var domain = s[(at + 1)..];
        var labels = domain.Split('.');
        return labels.Length < 2 || labels.Any(l => l.Length == 0 || l.StartsWith('-') || l.EndsWith('-'))
            ? null
            : new ReceiptContact(ReceiptContactKind.Email, s.ToLowerInvariant());
    }

    private static ReceiptContact? Phone(string s, string? country)
    {
        if (s.Skip(1).Any(ch => !(char.IsAsciiDigit(ch) || ch is ' ' or '-' or '(' or ')' or '.'))
            || !(char.IsAsciiDigit(s[0]) || s[0] is '+' or '(')) return null;
        var digits = new string(s.Where(char.IsAsciiDigit).ToArray());
        string? full;
        if (s[0] == '+') full = digits;
        else if (digits.StartsWith("00", StringComparison.Ordinal)) full = digits[2..];
        else if (country is null || !CallingCodes.TryGetValue(country.Trim(), out var cc)) full = null;
        else if (cc == "7" && digits.Length == 11 && digits[0] is '7' or '8') full = "7" + digits[1..];
        else full = cc + (digits.StartsWith('0') ? digits[1..] : digits);
        return full is { Length: >= 8 and <= 15 } && full[0] != '0'
            ? new ReceiptContact(ReceiptContactKind.Phone, "+" + full)
            : null;
    }
}
