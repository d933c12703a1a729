using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace DravaTra.App.Session;

/// <summary>Ответ функции <c>/api/station/*</c>.</summary>
/// <param name="Http">HTTP-код; 0 — ответа не было (транспорт).</param>
/// <param name="RetryAfterSec">Через сколько секунд можно повторить, если сервер это сообщил.</param>
public sealed record StationReply(
    int Http, string Status, string? Code, int? RetryAfterSec, JsonObject? Body)
{
    /// <summary>Транспорт: связи с сервером не было.</summary>
    public bool Transport => Http == 0;

    /// <summary>Сервер принял: 2xx и статус не <c>retry</c>.</summary>
    public bool Ok => Http is >= 200 and < 300 && Status != "retry";

    /// <summary>Рабочее место отключено: код <c>station_disabled</c> или 404 без кода.</summary>
    public bool Disabled => Code == "station_disabled" || (Http == 404 && Code is null);

    /// <summary>Отказ транспорта: статус <c>retry</c>, причина в коде, тела нет.</summary>
    public static StationReply TransportFailure(string why) => new(0, "retry", why, null, null);
}

/// <summary>
/// Заявка на привязку станции. Времена — в миллисекундах.
/// </summary>
public sealed record StationPair
{
    /// <summary>
    /// States are compared as plain strings, and only Pending makes AwaitsCashier true. Other
    /// states have no effect here.
    /// </summary>
    public const string Issued = "issued";
    public const string Pending = "pending_confirmation";
    public const string Confirmed = "confirmed";
    public const string Declined = "declined";
    public const string Expired = "expired";

    /// <summary>
    /// These default to empty strings, so a missing field yields "" rather than null.
    /// </summary>
    [JsonPropertyName("pairId")]     public string PairId { get; init; } = "";
    [JsonPropertyName("app")]        public string App { get; init; } = "";

    [JsonPropertyName("wp")]         public string Workplace { get; init; } = "";
    [JsonPropertyName("state")]      public string State { get; init; } = "";

    /// <summary>
    /// A time field missing from the JSON stays 0.
    /// </summary>
    [JsonPropertyName("issuedAt")]   public long IssuedAt { get; init; }
    [JsonPropertyName("expiresAt")]  public long ExpiresAt { get; init; }
    [JsonPropertyName("name")]       public string? Name { get; init; }
    [JsonPropertyName("keyFp")]      public string? KeyFp { get; init; }
    [JsonPropertyName("confirmCode")] public string? ConfirmCode { get; init; }
    [JsonPropertyName("claimedAt")]  public long ClaimedAt { get; init; }
    [JsonPropertyName("decideBy")]   public long DecideBy { get; init; }
    [JsonPropertyName("deviceId")]   public string? DeviceId { get; init; }

    /// <summary>Ждёт, чтобы кассир сверил код и решил.</summary>
    [JsonIgnore] public bool AwaitsCashier => State == Pending;
}

/// <summary>
/// Привязанная станция.
/// </summary>
public sealed record StationDevice
{
    [JsonPropertyName("deviceId")]     public string DeviceId { get; init; } = "";
    [JsonPropertyName("keyFp")]        public string KeyFp { get; init; } = "";
    [JsonPropertyName("app")]          public string App { get; init; } = "";

    [JsonPropertyName("name")]         public string? Name { get; init; }
    [JsonPropertyName("epoch")]        public long Epoch { get; init; }
    [JsonPropertyName("enrolledAt")]   public long EnrolledAt { get; init; }
    [JsonPropertyName("enrolledBy")]   public string? EnrolledBy { get; init; }
    /// <summary>
    /// A missing cloudConfirmed or trusted reads as false.
    /// </summary>
    [JsonPropertyName("cloudConfirmed")] public bool CloudConfirmed { get; init; }
    [JsonPropertyName("trustUntil")]   public long TrustUntil { get; init; }
    [JsonPropertyName("trusted")]      public bool Trusted { get; init; }
    /// <summary>
    /// Both null and an empty ActorId mean SignedIn is false.
    /// </summary>
    [JsonPropertyName("actorId")]      public string? ActorId { get; init; }
    [JsonPropertyName("grantExpiresAt")] public long GrantExpiresAt { get; init; }

    /// <summary>На станции выполнен вход: задан исполнитель.</summary>
    [JsonIgnore] public bool SignedIn => !string.IsNullOrEmpty(ActorId);
}
