/*
 * Collects a diagnostic bundle from the cash register and sends it to support. It also turns each
 * delivery outcome into log lines and cashier-facing text. PosDiag gives a DiagController its
 * parts: an HTTP API that reads credentials per call, callbacks for busy and signed-in state, the
 * bundle builder and a bridge uploader. Its Result handler writes one line per outcome to the app
 * log. BridgeUploader tries the bridge on the local network first, then the cloud relay. It
 * records each attempt in DiagJournal and returns a status of the form "sent", "failed:…" or
 * "unavailable:…". PosDiagTexts maps DiagSelfReport and DiagResult values to cashier strings.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Core.SupportDiag;
using DravaTra.App.Strings;
using DravaTra.Card;
using Garvora.Print.Bridge;
using Garvora.UI.Localization;

namespace DravaTra.App.Session;

/// <summary>
/// Отправка журнала кассы в поддержку: сборка пакета диагностики, доставка через мост
/// и запись результата в журнал приложения.
/// </summary>
public sealed class PosDiag : IDisposable
{
    /// <summary>
    /// Shared with the nested BridgeUploader, which reaches the bridge, hardware relay and cloud
    /// check through this field.
    /// </summary>
    private readonly PosSession _s;
    private readonly Garvora.Core.Support.ICoreLog _log;

    /// <summary>
    /// Prefers the current location and falls back to the shift location from preferences. When
    /// both are missing it is null, the bundle context carries no location, and BridgeUploader
    /// skips the cloud relay.
    /// </summary>
    private string? LocationId => _s.CurrentLocation?.Id ?? _s.Prefs.ShiftLocationId;

    /// <summary>Признак занятости кассы для контроллера диагностики.</summary>
    public Func<bool> Busy { get; set; } = static () => false;

    public PosDiag(PosSession session, Garvora.Core.Support.ICoreLog log)
    {
        _s = session;
        _log = log;

        var auth = session.Auth;
        // The delegate awaits the brand, then the current id token, each time it runs rather than
        // once at construction. It packs the API base, token and admin web base into DiagAuth.
        Api = new DiagHttpApi(async ct =>
        {
            var brand = await auth.Sessions.BrandAsync(ct).ConfigureAwait(false);
            var id = await auth.Sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false);
            return new DiagAuth(brand.ApiBase, id, brand.AdminWebBase);
        });

        // Busy is wrapped in a lambda that reads the property on every call, so a later assignment
        // to Busy still reaches the controller. SignedIn is true outside station mode, and in
        // station mode only while the cloud is reachable. Bridge creates a new uploader per call.
        // DeviceName falls back to the machine name when ComputerName is null.
        Controller = new DiagController(new DiagControllerHost
        {
            Api = Api,
            ApiBase = async ct => (await auth.Sessions.BrandAsync(ct).ConfigureAwait(false)).ApiBase,
            Busy = () => Busy(),
            SignedIn = () => !_s.StationMode.Value || _s.CloudReachable(),
            BuildPart = BuildPart,
            Bridge = () => new BridgeUploader(this),
            DeviceName = () => PosSession.ComputerName ?? Environment.MachineName,
        });

        // A result that carries a self-report is logged as one detailed line; any other result
        // gets a short message.
        Controller.Result += r =>
        {
            if (r.Report is { } self)
            {
                // Example: Status Partial, no Ref, PosStatus "sent", bridge requested with null
                // BridgeStatus, no code, HttpStatus 0, no retry and null ApiHost give "журнал по
                // просьбе кассира: отправлен частично, касса sent, мост —, сервер ?".
                var line = "журнал по просьбе кассира: " +
                           $"{PosDiagTexts.LogStatus(self.Status)}" +
                           $"{(self.Ref is null ? "" : $", номер {self.Ref}")}" +
                           $", касса {self.PosStatus ?? "не отправлялась"}" +
                           $", мост {(self.BridgeRequested ? self.BridgeStatus ?? "—" : "нет")}" +
                           $"{(self.FailureCode is null ? "" : $", код {self.FailureCode}")}" +
                           $"{(self.HttpStatus != 0 ? $", HTTP {self.HttpStatus}" : "")}" +
                           $"{(self.RetryAfterSec is { } ra ? $", повтор через {ra} с" : "")}" +
                           $", сервер {self.ApiHost ?? "?"}";
                // Only a fully sent report is logged as info; Partial and Failed are logged as
                // warnings.
                if (self.Status == DiagSelfStatus.Sent)
                    _log.Info("support-diag", line);
                else
                    _log.Warn("support-diag", line);
                // Returning here keeps a self-report from also being logged by the switch below.
                return;
            }

            // Every result on this path, Failed included, is logged at info level; Sent and any
            // other kind fall to the generic default text.
            var message = r switch
            {
                DiagResult.SelfSent s => "журнал отправлен по просьбе кассира, номер " + s.Ref +
                                         (s.BridgeStatus is null ? "" : ", мост " + s.BridgeStatus),
                DiagResult.SentBridgeIssue b => "журнал отправлен, мост " + b.BridgeStatus,
                DiagResult.Failed f => "журнал не отправлен: " + f.Reason,
                _ => "журнал отправлен в поддержку",
            };
            _log.Info("support-diag", message);
        };
    }

    public DiagHttpApi Api { get; }

    public DiagController Controller { get; }

    /// <summary>Кадр с событием изменения диагностики будит контроллер сразу.</summary>
    public void OnFrame(string text)
    {
        // A plain ordinal substring test on the raw frame without parsing it, so any frame
        // containing that text wakes the controller.
        if (text.Contains("remote.diag.changed", StringComparison.Ordinal))
            Controller.Signal();
    }

    /// <summary>Пакет диагностики кассы для отправки в поддержку.</summary>
    internal string BuildPart(string requestId)
    {
        // The platform is "linux" on Linux and "windows" on every other OS. The architecture is
        // lowercased, so X64 becomes "x64".
        var app = new DiagAppInfo(
            "DravaTra",
            Program.Version,
            null,
            OperatingSystem.IsLinux() ? "linux" : "windows",
            RuntimeInformation.OSDescription,
            RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            PosSession.ComputerName);

        string? brand = null;
        // Reading the brand domain may throw; the exception is swallowed so the bundle is still
        // built, with a null brand.
        try { brand = _s.Auth.Sessions.Brand.Domain; } catch (Exception) { }
        var context = new DiagContextInfo(brand, LocationId, null, _s.DeviceId);

        // The built bundle goes through Fit with a limit of 1024 * 1024 = 1,048,576, and Fit's
        // result is what gets returned.
        var bundle = DiagBundles.Fit(DiagBundles.Build(
            DiagContract.NativePosKind, requestId, app, context, State(), DiagJournal.Snapshot()), 1024 * 1024);
        return bundle;
    }

    /// <summary>Снимок состояния кассы для пакета диагностики.</summary>
    internal JsonObject State()
    {
        // Every key is read through Add, so one failing getter does not abort the snapshot.
        var o = new JsonObject();
        void Add(string key, Func<JsonNode?> read)
        {
            // A throwing read stores "error: " plus the exception type name, for example "error:
            // NullReferenceException", under that key.
            try { o[key] = read(); }
            catch (Exception ex) { o[key] = "error: " + ex.GetType().Name; }
        }

        Add("language", static () => GarvoraLanguage.Current);
        Add("online", () => _s.Network.IsOnline());
        Add("stationMode", () => _s.StationMode.Value);
        // The feed state is stored as its enum name.
        Add("feed", () => _s.Monitor.FeedState.ToString());
        Add("location", () => LocationId);
        Add("registerName", () => _s.Prefs.RegisterName);
        Add("bridge", () =>
        {
            var b = _s.Bridge;
            // Pair is read once, so paired, pairHost and pairPort describe the same value; host
            // and port are null when unpaired.
            var pair = b.Pair.Value;
            // cloudRelay reports whether the hardware relay object exists, the same one
            // BridgeUploader needs for the cloud route.
            var o = new JsonObject
            {
                ["localPort"] = b.LocalPort.Value,
                ["localChecked"] = b.LocalChecked.Value,
                ["paired"] = pair is not null,
                ["pairHost"] = pair?.Host,
                ["pairPort"] = pair?.Port,
                ["lastTest"] = b.TestResult.Value?.ToString(),
                ["cloudRelay"] = _s.Hardware is not null,
            };
            return o;
        });
        // workingSetMb divides bytes by 1,048,576 and rounds to one decimal, so 157,286,400 bytes
        // give 150.0.
        Add("process", () => new JsonObject
        {
            ["runtime"] = RuntimeInformation.FrameworkDescription,
            ["workingSetMb"] = Math.Round(Environment.WorkingSet / (1024.0 * 1024.0), 1),
            ["processors"] = Environment.ProcessorCount,
        });
        return o;
    }

    public void Dispose() => Controller.Dispose();

    /// <summary>Доставка через мост: сначала по локальной сети, затем через облачный ретранслятор.</summary>
    private sealed class BridgeUploader(PosDiag d) : IDiagBridgeUploader
    {
        /// <summary>
        /// Returns the first usable status from the local bridge, else from the cloud relay, else a
        /// status saying which route was missing.
        /// </summary>
        public async Task<string> UploadAsync(string requestId, string uploadUrl, string ticket,
            CancellationToken ct = default)
        {
            // The same three fields are sent on both routes.
            var body = new JsonObject
            {
                ["requestId"] = requestId,
                ["uploadUrl"] = uploadUrl,
                ["ticket"] = ticket,
            };

            // Records that the bridge returned some reply, to tell "bridge present but no usable
            // answer" apart from "no bridge at all" at the end.
            var hadLink = false;
            var lan = await d._s.Bridge.DiagUploadAsync(body, ct).ConfigureAwait(false);
            if (lan is not null)
            {
                hadLink = true;
                // Any LAN status is returned at once, failures included, so the cloud is not tried
                // after, for example, "failed:timeout". Only a null status falls through.
                if (LanStatus(lan) is { } status)
                    return Log(status, "lan");
            }

            // The cloud route needs a location, a hardware relay and a reachable cloud; if any is
            // missing, control goes straight to the final status.
            if (d.LocationId is { } location && d._s.Hardware is { } hardware && d._s.CloudReachable())
            {
                try
                {
                    // A deep clone gives the relay its own JSON tree, separate from the one passed
                    // to the LAN call; the relay wait is 60 seconds.
                    var data = await hardware.SendAsync(location, "diag.upload", (JsonObject)body.DeepClone(),
                        TimeSpan.FromSeconds(60), ct).ConfigureAwait(false);
                    return Log(CloudStatus(data), "cloud");
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    return Log("failed:" + DiagSendFlow.Reason(ex.Message), "cloud");
                }
            }

            // "failed:bridge_unreachable" when the bridge replied without a usable status,
            // "unavailable:no_bridge" when it gave no reply object.
            return Log(hadLink ? "failed:bridge_unreachable" : "unavailable:no_bridge", "none");
        }

        /// <summary>Тело ответа моста: {"ok":true,"uploaded":...} либо {"ok":false,"error":"..."}.</summary>
        private static string? LanStatus(BridgeHttpReply reply)
        {
            // Null means "not delivered", so the caller moves on to the cloud; Broken counts as a
            // timeout, and any other reply type also yields null.
            if (reply is BridgeHttpReply.NotDelivered)
                return null;
            if (reply is BridgeHttpReply.Broken)
                return "failed:timeout";
            if (reply is not BridgeHttpReply.Answered a)
                return null;

            JsonObject? parsed = null;
            // Invalid JSON, or JSON that is not an object, leaves parsed null and is not an error
            // here.
            try { parsed = JsonNode.Parse(a.Body) as JsonObject; }
            catch (JsonException) { }
            // error is used only when it is a non-empty string. notOk is set only by an explicit
            // boolean false, so a missing or non-boolean "ok" counts as success.
            var error = parsed?["error"] is JsonValue ev && ev.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
            var notOk = parsed?["ok"] is JsonValue okValue && okValue.TryGetValue<bool>(out var ok) && !ok;

            // Examples: 200 with {"ok":false,"error":"x"} gives "failed:" plus Reason("x"); 200
            // with a non-JSON body gives "sent"; 404 with no JSON object gives
            // "failed:bridge_outdated"; 404 with a JSON body and 500 without an error use
            // "http_404" and "http_500".
            return a.Status switch
            {
                >= 200 and < 300 when !notOk => "sent",
                >= 200 and < 300 => "failed:" + DiagSendFlow.Reason(error ?? "bridge_error"),
                // 404 без JSON-тела — мост старой версии без этой ветки.
                404 when parsed is null => "failed:bridge_outdated",
                401 or 403 => "failed:" + DiagSendFlow.Reason(error ?? "bridge_auth"),
                _ => "failed:" + DiagSendFlow.Reason(error ?? "http_" + a.Status),
            };
        }

        /// <summary>Ответ облачного ретранслятора: {"ok":…,"error":"…"}.</summary>
        internal static string CloudStatus(JsonNode? data)
        {
            // A null or non-object reply counts as delivered.
            if (data is not JsonObject o)
                return "sent";
            var okValue = o["ok"] as JsonValue;
            // Fails when "ok" is false or when a non-empty error is present, even if "ok" is true.
            var notOk = okValue is not null && okValue.TryGetValue<bool>(out var b) && !b;
            var error = (o["error"] as JsonValue) is { } v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
            return notOk || error is not null ? "failed:" + DiagSendFlow.Reason(error ?? "bridge_error") : "sent";
        }

        /// <summary>
        /// Writes each final status to the diagnostic journal, info for "sent" and warn otherwise,
        /// tagged with the route lan, cloud or none. It returns the status unchanged so callers can
        /// return it directly.
        /// </summary>
        private string Log(string status, string via)
        {
            DiagJournal.Log("bridge", status == "sent" ? "info" : "warn", "diag.upload " + status,
                new Dictionary<string, object?> { ["via"] = via });
            return status;
        }
    }
}

/// <summary>Тексты результата отправки журнала для кассира.</summary>
public static class PosDiagTexts
{
    /// <summary>Статус для строки журнала приложения.</summary>
    public static string LogStatus(DiagSelfStatus s) => s switch
    {
        DiagSelfStatus.Sent => "отправлен",
        DiagSelfStatus.Partial => "отправлен частично",
        _ => "не отправлен",
    };

    /// <summary>Причина неудачи понятными кассиру словами.</summary>
    public static string Why(DiagReasonKind kind, int? retryAfterSec = null) => kind switch
    {
        DiagReasonKind.NeedBridge => PosAppStrings.DiagReasonNoBridge,
        DiagReasonKind.BridgeHttpIssue => PosAppStrings.DiagWhyBridge,
        DiagReasonKind.Network => PosAppStrings.DiagWhyNetwork,
        DiagReasonKind.Unauthorized => PosAppStrings.DiagWhyUnauthorized,
        DiagReasonKind.RateLimited => retryAfterSec is > 0
            ? PosAppStrings.DiagWhyRateLimitedWait(retryAfterSec.Value)
            : PosAppStrings.DiagReasonRateLimited,
        DiagReasonKind.WrongRegion => PosAppStrings.DiagWhyRegion,
        DiagReasonKind.ServiceDisabled => PosAppStrings.DiagWhyServiceOff,
        DiagReasonKind.TooLarge => PosAppStrings.DiagWhyTooLarge,
        DiagReasonKind.Expired => PosAppStrings.DiagWhyExpired,
        DiagReasonKind.ServerReply => PosAppStrings.DiagWhyServerReply,
        DiagReasonKind.ServerIssue => PosAppStrings.DiagWhyServerError,
        DiagReasonKind.Cancelled => PosAppStrings.DiagWhyCancelled,
        _ => PosAppStrings.DiagWhyUnknown,
    };

    /// <summary>Причина по статусу отправки или коду сервера.</summary>
    public static string Why(string statusOrCode, int httpStatus = 0, int? retryAfterSec = null)
        => Why(DiagReasons.Classify(statusOrCode, httpStatus), retryAfterSec);

    /// <summary>Начинает строку с заглавной буквы.</summary>
    public static string Sentence(string text)
        => text.Length == 0 ? text : char.ToUpper(text[0], CultureInfo.CurrentUICulture) + text[1..];

    /// <summary>Заголовок результата по статусу отправки.</summary>
    public static string Title(DiagSelfStatus status) => status switch
    {
        DiagSelfStatus.Sent => "✅ " + PosAppStrings.DiagResultSent,
        DiagSelfStatus.Partial => "⚠️ " + PosAppStrings.DiagResultPartial,
        _ => "❌ " + PosAppStrings.DiagResultFailed,
    };

    /// <summary>Строка кассы: отправлено, не отправлено или отказ с причиной.</summary>
    public static string PosLine(DiagSelfReport r) => PosAppStrings.DiagPartPos + " — " + (r.PosStatus switch
    {
        "sent" => PosAppStrings.DiagPartSent,
        // retryAfterSec учитывается только в строке кассы.
        { } why => PosAppStrings.DiagPartFailed(Why(why, r.HttpStatus, r.RetryAfterSec)),
        null => PosAppStrings.DiagPartNotSent,
    });

    /// <summary>
    /// Строка моста выводится всегда: если мост не запрашивался или адресата нет — "пропущено",
    /// иначе результат доставки с причиной.
    /// </summary>
    public static string BridgeLine(DiagSelfReport r) => PosAppStrings.DiagPartBridge + " — " + (r.BridgeRequested
        ? r.BridgeStatus == "sent" ? PosAppStrings.DiagPartSent
          : r.BridgeStatus is { } why
              // Пропуск (нет адресата) — не "не принят".
              ? why.StartsWith("unavailable:", StringComparison.Ordinal)
                && DiagReasons.Classify(why) == DiagReasonKind.NeedBridge
                  ? PosAppStrings.DiagPartSkipped(Why(DiagReasonKind.NeedBridge))
                  : PosAppStrings.DiagPartFailed(
                      Why(DiagReasons.Classify(why) == DiagReasonKind.Unknown ? DiagReasonKind.BridgeHttpIssue : DiagReasons.Classify(why)))
          : PosAppStrings.DiagPartNotSent
        : PosAppStrings.DiagPartSkipped(Why(DiagReasonKind.NeedBridge)));

    /// <summary>Куда ушло: сервер из ApiBase и время отправки.</summary>
    public static string Destination(DiagSelfReport r)
        => PosAppStrings.DiagDestination(r.ApiHost ?? "—", r.At.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture));

    /// <summary>
    /// Код (и HTTP-статус при отказе кассы) — мелким текстом; <c>null</c>, когда всё
    /// отправлено или кода нет.
    /// </summary>
    public static string? Code(DiagSelfReport r)
    {
        // A fully sent report shows no code.
        if (r.Status == DiagSelfStatus.Sent)
            return null;
        // При частичной отправке код берётся от моста.
        var code = r.Status == DiagSelfStatus.Failed ? r.FailureCode : DiagReasons.CodeOf(r.BridgeStatus);
        // Null or empty codes show nothing, including a partial send whose bridge status yields no
        // code.
        if (string.IsNullOrEmpty(code))
            return null;
        // HTTP is appended only on a full failure with a nonzero status, for example "x · HTTP
        // 500"; a partial send shows the bridge code alone.
        return PosAppStrings.DiagCodeLabel(r.HttpStatus != 0 && r.Status == DiagSelfStatus.Failed
            ? $"{code} · HTTP {r.HttpStatus}" : code);
    }

    /// <summary>Причина отказа в виде предложения.</summary>
    public static string FailureSentence(DiagSelfReport r) => Sentence(Why(r.FailureKind, r.RetryAfterSec));

    /// <summary>
    /// Всплывашка после попытки. null, когда результат показывается самоотчётом.
    /// </summary>
    public static string? Toast(DiagResult r) => r switch
    {
        _ when r.IsSelf => null,
        DiagResult.Sent => PosAppStrings.DiagSent,
        DiagResult.SentBridgeIssue s => PosAppStrings.DiagSentBridgeIssue(Why(s.BridgeStatus)),
        DiagResult.Failed f => PosAppStrings.DiagFailed(Why(f.Reason)),
        DiagResult.SelfSent s => PosAppStrings.DiagSelfSent(s.Ref),
        _ => null,
    };
}
