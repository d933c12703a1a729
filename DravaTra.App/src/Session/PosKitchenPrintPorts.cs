/*
 * Holds the settings and delegates that kitchen printing on the till works through, fixed at
 * object creation with init-only setters. The required members are KdsSettings, Canon, Claim,
 * LocalPrint and DeviceId, so the compiler rejects an initializer that leaves any of them out. The
 * optional delegates without defaults stay null when not set. The remaining members fall back to
 * working defaults: no order is sending, the relay is disconnected, the cloud is online, the menu
 * is empty, the clock is UTC and delays go through Task.Delay.
 */
using System.Text.Json.Nodes;
using Garvora.Orders.Bill;
using Garvora.Orders.KitchenPaper;

namespace DravaTra.App.Session;

/// <summary>Порты кухонной печати кассы: доступ к заказу, принтерам, мосту и очередям,
/// а также интервалы ожидания и повторов.</summary>
public sealed class PosKitchenPrintPorts
{
    public required Func<CancellationToken, Task<string?>> KdsSettings { get; init; }

    public required Func<string, string, CancellationToken, Task<JsonObject?>> Canon { get; init; }

    /// <summary>
    /// Unlike Canon, this one is synchronous and takes no cancellation token.
    /// </summary>
    public Func<string, string, JsonObject?>? LocalCanon { get; init; }

    public required Func<string, string, JsonObject, CancellationToken, Task<bool>> Claim { get; init; }

    public required Func<string, JsonObject, CancellationToken, Task<LanPrintOutcome>> LocalPrint { get; init; }

    public Func<string, string, JsonObject, CancellationToken, Task<JsonNode?>>? Relay { get; init; }

    public Func<string, string, CancellationToken, Task<string?>>? BridgeOfDevice { get; init; }

    public Func<string, CancellationToken, Task<IReadOnlyList<(string, int)>>>? PendingJobs { get; init; }

    public Func<string, string, CancellationToken, Task<bool>>? CancelJob { get; init; }

    public Func<string, CancellationToken, Task<KitchenPrintTarget?>>? ReceiptTarget { get; init; }

    public Func<string, CancellationToken, Task<JsonNode?>>? Devices { get; init; }

    public required string DeviceId { get; init; }

    public string? LedgerPath { get; init; }

    public string? OutboxPath { get; init; }

    public string? PendingPath { get; init; }

    public bool ManualRetry { get; init; }

    public IReadOnlyList<int>? PollMs { get; init; }

    public Func<string, bool> SendingOrder { get; init; } = _ => false;

    /// <summary>
    /// The default 3000 ms wait is six times the default 500 ms poll step.
    /// </summary>
    public int NumberWaitMs { get; init; } = 3000;

    public int NumberPollMs { get; init; } = 500;

    public int CreateQuietMs { get; init; } = 120;

    public Func<bool> RelayConnected { get; init; } = () => false;

    public Func<string, PosKitchenMenu> Menu { get; init; } = _ => PosKitchenMenu.Empty;

    /// <summary>
    /// By default every order id maps to "stations".
    /// </summary>
    public Func<string, string> PrintOnSave { get; init; } = _ => "stations";

    public Func<string?> LiveEditingOrderId { get; init; } = () => null;

    public Func<string, string?> OrderLocation { get; init; } = _ => null;

    /// <summary>Локаль ресторана для слов кухонных билетов.</summary>
    public Func<string?> Locale { get; init; } = () => "en";

    /// <summary>Слова кухонных билетов.</summary>
    public Func<KitchenTicketLabels> Labels { get; init; } = () => new KitchenTicketLabels();

    /// <summary>Настройки бумаги; null — не заданы.</summary>
    public Func<string?, string?, KitchenPaperSettings?> Paper { get; init; } = (_, _) => null;

    /// <summary>Метки блоков ленты правок: имя устройства и слово «заказ».</summary>
    public Func<(string From, string OrderWord)> ChangesLabels { get; init; } = () => ("POS", "Order");

    /// <summary>
    /// The default steps are 30 s, 1 min, 2 min and 5 min.
    /// </summary>
    public IReadOnlyList<int> RetryMs { get; init; } = [30000, 60000, 120000, 300000];

    /// <summary>
    /// 1800000 ms is 30 minutes.
    /// </summary>
    public int RetryDeadlineMs { get; init; } = 1800000;

    public int RetryTickMs { get; init; } = 5000;

    /// <summary>
    /// Now and Delay can be replaced, so the clock and waiting can be controlled from outside; the
    /// default Delay passes the token on to Task.Delay.
    /// </summary>
    public Func<DateTimeOffset> Now { get; init; } = () => DateTimeOffset.UtcNow;

    public Func<int, CancellationToken, Task> Delay { get; init; } = (ms, ct) => Task.Delay(ms, ct);

    public int QuietMs { get; init; } = 600;

    /// <summary>
    /// The default offsets are 0 ms, 1.5 s and 3 s.
    /// </summary>
    public IReadOnlyList<int> CanonWaitMs { get; init; } = [0, 1500, 3000];

    public Func<bool> CloudOnline { get; init; } = () => true;

    /// <summary>
    /// 6000 ms is 6 seconds.
    /// </summary>
    public int FailoverCheckMs { get; init; } = 6000;
}
