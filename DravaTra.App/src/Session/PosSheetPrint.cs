using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Print;
using Garvora.Print.Bridge;
using DravaTra.Print;

namespace DravaTra.App.Session;

/// <summary>
/// Печать чека в кассе — по тому же маршруту, что credentials чека
/// (/admin/drafts/:id/bill-print), только к печати чека: лист (формат
/// файла — document-model.md §6, реестр — pos-print-docs.md §11). Они
/// не сливаются в один маршрут: чек — сбор долга, credentials — операция
/// того же раунда на сервере и одноразовый pickup (§17, whatsapp.md §4);
/// у чека своя команда, чужой оффлайн-лимит не наследуется
/// (workspace-print-and-bill-ownership.md §0, §14).
///
/// MVP Электрона — выставительный чек (text-комнаты, оффлайн отказ):
/// здесь — лист primary (/pos-sheet): выписка календаря выдаётся онлайн,
/// итог — по resolve-контурам: полный чек тянет пересборку, бриджа и
/// ранний факт у POS нет (legacyResolves  OpenPosBill.tsx:2303-2343),
/// при неудачном резолве клиент шлёт инлайн черновик отчёта. Чек
/// в формате text печатается нативно — без сетевых обменов вовсе.
/// </summary>
internal static class PosSheetPrint
{
    // Поверхность выключателя — в PosSheetSwitch (DravaTra.Print, интеграционный
    // контур PDF-листов, pos-print-docs.md §11): один флажок для касты чека здесь
    // и кастомера в BillPreviewDialog, Электрон — настройкой redirectOrderPrintToPdf.
    internal static bool Enabled { get => PosSheetSwitch.On; set => PosSheetSwitch.On = value; }

    /// <summary>
    /// Резолв того же источника и той же функцией, что печатает. Также
    /// входной лист для предпросмотра в BillPreviewDialog (§8: срез без
    /// чека — требование модалки). Заменителем kitchen не бывает: источник
    /// объявлен left (pos-print-docs.md §7).
    /// </summary>
    public static JsonObject? Resolved(PosSession s, string kind, string? locationId)
    {
        // Returns null when the switch is off or there is no location, so callers take the
        // non-sheet path.
        if (!Enabled || string.IsNullOrEmpty(locationId))
            return null;

        try
        {
            JsonObject? resolved = PosPrintDocsSheet.Resolve(
                kind, s.PrintDocs.File(locationId),
                new PrintDocResolveContext(
                    s.PrintDocs.WorkspaceId(locationId), s.PrintDocs.DeviceId),
                s.Location(locationId)?.BusinessType,
                legacy: null);

            // Only a resolution whose paper is "sheet" is returned. A non-string paper value
            // throws and ends in the catch, which also returns null.
            return resolved?["paper"]?.GetValue<string>() == "sheet" ? resolved : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // POS не ходит за легаси-черновиком (MVP — text-комнаты,
            // pos-print-docs.md §11): дефект спаривания — в ленту, чек
            // печатается лентой (Сервер — та же политика из callers).
            s.Log.Warn("print-docs", $"лист {kind}: итог не построен — лента", ex);
            return null;
        }
    }

    /// <summary>
    /// Пороги выставительного чека — pos-print-docs.md §7, текст —
    /// §9: блок тот же чек-текст (CheckoutHost.FormattedReceipt при
    /// открытии, per-эпоха AddsBlock), срез для долга — онлайн,
    /// номера — из kDB чека.
    /// </summary>
    public static async Task<PosPrintDocsSheet.SheetOutcome?> ReceiptAsync(PosSession s,
        JsonObject resolved, Money.Receipt rc,
        string? locationId, string? currency, string? channel, string? logoPng,
        Ports? ports = null)
    {
        // Tests pass their own ports. Otherwise the live server and bridge calls are used.
        var p = ports ?? Live(s, locationId);
        string sheetKind = resolved["sheetKind"]?.GetValue<string>() ?? "sheet";

        // Время заверения итога сервером не входит в ключ операции (один
        // черновик — один заверенный итог, per-эпоха; см. ниже).
        // Блок выставительного чека — text, пересечение §14 не срабатывает.
        LocationInfo? loc = s.Location(locationId!);

        // Номер заказа — мерчант-визуализация при наличии, long как была;
        // номер заказа через программную KOT-вкладку не включается —
        // интерактивного пути заказа в MVP нет (§9).
        var vars = new PrintCodeVars(
            OrderNumber: rc.OrderNumber,
            BillNumber: rc.Number > 0 ? rc.Number.ToString(CultureInfo.InvariantCulture) : null,
            OrderTotal: rc.Total,
            RoundedOrderTotal: null,
            LocationId: locationId!,
            LocationName: loc?.DisplayName,
            Time: rc.IssuedAt);

        // These are built once, before the print call, and the PDF delegate reuses them each time
        // it runs.
        JsonObject snapshot = PosPrintDocsSheet.SnapshotOf(rc, sheetKind, currency);
        JsonObject settings = PosPrintDocsSheet.SettingsOf(resolved, channel, vars);
        JsonObject assets = PosPrintDocsSheet.AssetsOf(resolved,
            s.PrintDocs.File(locationId!), logoPng);
        string? lang = ((resolved["effective"] as JsonObject)?["lang"] as JsonObject)
            ?["primary"]?.GetValue<string>();

        // Каждое нажатие — отдельная операция (context.md §17), per-эпоха
        // (IssuedAtUtc не входит: Receipt.ExportIdentity): PDF заверенного итога
        // — неизменяем, повтор edit_prohibited (post-bill.js:1122-1124,
        // HttpExceptions.cs:171-203).
        ConcurrentDictionary<string, int> presses = Presses;
        // The key excludes the issue time. Each press of the same sheet kind for the same receipt
        // gets the next epoch: 1, then 2, and so on. The counts live only in process memory, so a
        // restart begins again at 1.
        string operationKey = $"{sheetKind}:{rc.Id}";
        int epoch = presses.AddOrUpdate(operationKey, 1, (_, n) => n + 1);

        string userId;
        try
        {
            // A failed or null owner lookup yields an empty user id, and printing still goes
            // ahead.
            userId = await s.Auth.Sessions.CurrentOwnerIdAsync(s.Life).ConfigureAwait(false) ?? "";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            userId = "";
        }

        PosPrintDocsSheet.SheetOutcome outcome = await PosPrintDocsSheet.PrintAsync(resolved,
                s.PrintDocs.DeviceId ?? "pos", epoch, rc.Id,
                async ct =>
                {
                    try
                    {
                        // A failed PDF request is logged and passed on as null, not thrown.
                        // Cancellation still propagates.
                        JsonNode? r = await p.PostPdf(
                            PosPrintDocsSheet.PdfRequest(userId, locationId!,
                                snapshot, settings, lang, assets), ct).ConfigureAwait(false);
                        return PosPrintDocsSheet.PdfOf(r);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        s.Log.Warn("print-docs", $"лист {sheetKind}: PDF не получен", ex);
                        return null;
                    }
                },
                p.BridgeSheet, p.SystemPrint, s.Life)
            .ConfigureAwait(false);

        s.Log.Info("print-docs",
            $"лист {sheetKind} чека {rc.Id}: {outcome.Outcome}{(outcome.Code is null ? "" : $" {outcome.Code}")}");

        // Гвозди wire-пути (resicordova.js:2959-2963): id не разрешился в
        // zip — как id шаблона, так и id вложения в последнем читанном
        // файле — "no_pdf"; ключи кодов в ответе не было — "not_sheet".
        // Фолбэк на ленту для обеих кастов БЕЗ локального резолва
        // (pos-print-docs.md §10, MVP §11 п.2): тихий возврат в
        // trySheetReceipt — повтор дедупится по postId, на кассе
        // невидимый. Прочие исходы — через диалог (print-preview.md §8).
        if (outcome.Outcome == "failed" && outcome.Code is "no_pdf" or "not_sheet")
            return null;

        // Printed takes priority over queued. Any other outcome shows the failure with its code,
        // or "failed" when there is none.
        s.ShowFlash(outcome.Printed ? Strings.PosAppStrings.CashShiftPrintedOk
                    : outcome.Queued ? Strings.PosAppStrings.CashShiftPrintQueued
                    : Strings.PosAppStrings.BillPrintFailed(outcome.Code ?? "failed"));

        return outcome;
    }

    private static readonly ConcurrentDictionary<string, int> Presses = new(StringComparer.Ordinal);

    // Контекст из отчётов/заказа: ответ бриджа рвётся транспортным
    // таймаутом (Bridge.cs:47-59) — печать долгая, очередь держит задание
    // до конца при разрыве половины (print-bridge.md §10.3) дедупом по
    // postId, постановка второй раз не идёт.
    private static readonly TimeSpan BridgeTimeout = TimeSpan.FromSeconds(45);

    // Швы тестов этого файла (не образец швов — им идти на Фазе E).
    internal sealed record Ports(
        Func<JsonObject, CancellationToken, Task<JsonNode?>> PostPdf,
        Func<JsonObject, CancellationToken, Task<(int Status, JsonNode? Ok)?>> BridgeSheet,
        Func<byte[], string, int, CancellationToken, Task<bool>> SystemPrint);

    internal static Ports Live(PosSession s, string? locationId) => new(
        // Путь лицевой — ответ на статье bodyClazzResult: прямой JsonNode,
        // не обёртка ajaxResult.
        PostPdf: async (body, ct) => await s.StaffApi.PostAsync(
            "/admin/crm/pos-sheet", body, ct).ConfigureAwait(false),
        BridgeSheet: async (body, ct) =>
        {
            // The LAN route is tried only when the local route returns null.
            BridgeHttpReply reply = await s.Bridge.LocalOpAsync(
                    locationId!, "POST", "/print/sheet", body, BridgeTimeout, ct)
                .ConfigureAwait(false)
                ?? await s.Bridge.LanOpAsync(
                    locationId!, "POST", "/print/sheet", body, BridgeTimeout, ct)
                .ConfigureAwait(false);

            // Any reply other than Answered counts as no answer.
            if (reply is not BridgeHttpReply.Answered a)
                return null;

            JsonNode? ok = null;
            try
            {
                // An empty body or invalid JSON keeps the status but sets Ok to null.
                ok = string.IsNullOrWhiteSpace(a.Body) ? null : JsonNode.Parse(a.Body);
            }
            catch (JsonException)
            {
                ok = null;
            }

            return (a.Status, Ok: ok);
        },
        SystemPrint: PosSheetSystemPrint.PrintAsync);
}
