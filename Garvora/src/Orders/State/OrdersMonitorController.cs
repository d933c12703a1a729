using System.Text.Json.Nodes;
using Garvora.Auth.Orders;
using Garvora.Auth.Storage;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Support;
using Garvora.Orders.Signals;
using Garvora.Sync;
using Garvora.UI.Localization;

namespace Garvora.Orders.State;

/// <summary>
/// The live orders feed of the register. It reads the account's orders list (the shared aggregate), the locations the
/// person sees and the menu names, and reads the list again when the cloud socket says an order changed, when the
/// socket comes back, and on a timer (often while the socket is down, rarely while it is up). It also keeps the order
/// open in the detail card, and sends the register's changes to an order (table move, pre-check mark) as order signals.
/// </summary>
public sealed class OrdersMonitorController : IAsyncDisposable
{
    private readonly OrdersRepository _orders;
    private readonly LocationsRepository _locations;
    private readonly MenuNamesRepository _menuNames;
    private readonly OrdersText _text;
    private readonly OrdersMonitorOptions _options;
    private readonly WebSocketLiveFeed? _feed;
    private readonly Func<bool, CancellationToken, Task<bool>> _writerTrust;
    private readonly Func<bool> _cloudWs;
    private readonly TimeSpan _pollOffline;
    private readonly TimeSpan _pollLive;
    private readonly ICoreLog? _log;
    private readonly SemaphoreSlim _refresh = new(1, 1);
    private readonly CancellationTokenSource _life = new();
    private Task? _loop;
    private string _locale = "";
    private string? _mySub;

    public OrdersMonitorController(OrdersRepository orders, LocationsRepository locations, MenuNamesRepository menuNames,
        OrderActionsRepository actions, OrdersText text, OrdersMonitorOptions options, WebSocketLiveFeed? feed,
        Func<bool, CancellationToken, Task<bool>> writerTrust, Func<bool> cloudWsEnabled,
        TimeSpan? pollOffline = null, TimeSpan? pollLive = null, ICoreLog? log = null)
    {
        _orders = orders;
        _locations = locations;
        _menuNames = menuNames;
        Actions = actions;
        _text = text;
        _options = options;
        _feed = feed;
        _writerTrust = writerTrust;
        _cloudWs = cloudWsEnabled;
        _pollOffline = pollOffline ?? TimeSpan.FromSeconds(20);
        _pollLive = pollLive ?? TimeSpan.FromMinutes(2);
        _log = log;
    }

    /// <summary>The feed now; replaced as a whole on every change.</summary>
    public OrdersUi Orders { get; private set; } = OrdersUi.Empty;

    /// <summary>The detail card now.</summary>
    public DetailUi Detail { get; private set; } = DetailUi.None;

    /// <summary>The order-status captions of the statuses in the feed, by key (<c>status.ready</c>, <c>status.delivery.ready</c>).</summary>
    public IReadOnlyDictionary<string, string> Strings { get; private set; } = new Dictionary<string, string>();

    public OrdersRepository OrdersRepository => _orders;

    public OrderActionsRepository Actions { get; }

    /// <summary>The staff member the register's order changes are signed by; null: the signed-in person.</summary>
    public CancelledBy? ActingStaff { get; set; }

    /// <summary>The state of the live socket feed; closed when the register has none.</summary>
    public WsState FeedState => _feed is { Connected: true } ? WsState.Open : _feed is not null && _cloudWs() ? WsState.Connecting : WsState.Closed;

    public event Action<OrdersUi>? OrdersChanged;
    public event Action<DetailUi>? DetailChanged;
    public event Action<WsState>? FeedStateChanged;

    /// <summary>Shows the orders list kept from the last run at once, without the network.</summary>
    public async Task ShowSnapshotAsync(string locale)
    {
        _locale = locale;
        if (await _orders.PeekAggregateTextAsync(_life.Token).ConfigureAwait(false) is not { } kept) return;
        try { Publish(Orders, Parse(kept.Text), Orders.Locations, Orders.MenuNames, null); }
        catch (System.Text.Json.JsonException ex) { _log?.Warn("orders", "kept orders list unreadable", ex); }
    }

    /// <summary>Starts the feed: the first full read, then the socket and the timer keep it fresh.</summary>
    public async Task StartAsync(string locale)
    {
        _locale = locale;
        if (_loop is not null) return;
        if (_feed is not null)
        {
            _feed.OrderMessage += OnOrderMessage;
            _feed.ConnectedChanged += OnConnected;
        }
        _loop = PollAsync(_life.Token);
        await RefreshAsync(full: true).ConfigureAwait(false);
    }

    /// <summary>Reads the orders list again; a failure keeps the shown orders and sets <see cref="OrdersUi.Error"/>.</summary>
    public Task RefreshAsync() => RefreshAsync(full: false);

    /// <summary>The folder of a location's order files in the data bucket.</summary>
    public string OrderFolder(string locationId) => "users/" + _orders.OwnerId + "/locations/" + locationId + "/orders";

    /// <summary>Switches the language of the status captions.</summary>
    public void SetLocale(string locale)
    {
        _locale = locale;
        Publish(Orders, [.. Orders.Orders, .. Orders.AwaitingAcceptance], Orders.Locations, Orders.MenuNames, Orders.Error);
    }

    /// <summary>The signed-in person; their sub signs changes when no <see cref="ActingStaff"/> is set.</summary>
    public void SetMySub(string? sub) => _mySub = sub;

    /// <summary>Marks the orders whose changes have not reached the feed yet (queued, sending, stuck).</summary>
    public void SetPendingOverlay(IReadOnlyDictionary<string, OrderOverlayState> marks)
    {
        Orders = Orders with { Pending = marks };
        OrdersChanged?.Invoke(Orders);
    }

    /// <summary>Opens an order in the detail card: what is kept of its file at once, the fresh file when it arrives.</summary>
    public void OpenOrder(OrderSummary order)
    {
        var folder = OrderFolder(order.LocationId);
        SetDetail(new DetailUi(order, _orders.PeekOrderDetails(folder, order.OrderId), null));
        _ = LoadDetailAsync(order, folder);
    }

    public void CloseDetail() => SetDetail(DetailUi.None);

    /// <summary>The screen showed the notice; it is not shown again.</summary>
    public void ClearFlash() => Detail = Detail with { Flash = null };

    /// <summary>
    /// Moves a bill to another table (an <c>update</c> signal with the table's code and name). The detail card of that
    /// bill gets <paramref name="done"/> once the cloud took the move, <paramref name="unconfirmed"/> while it waits in
    /// the journal.
    /// </summary>
    public async Task<SignalResult> TransferOrderToTableAsync(OrderSummary order, string codeId, string tableName,
        string unconfirmed, string done)
    {
        var result = await WriteAsync(order, new JsonObject { ["qrCode"] = codeId, ["qrCodeName"] = tableName }).ConfigureAwait(false);
        if (result.Success && Detail.Summary?.OrderId == order.OrderId)
            SetDetail(Detail with { Flash = result.DeliveryStatus == "delivered" ? done : unconfirmed });
        if (result.Success) _ = RefreshAsync();
        return result;
    }

    /// <summary>Stamps the time the pre-check of the bill was printed (ISO, UTC).</summary>
    public Task<SignalResult> MarkPrecheckPrintedAsync(OrderSummary order, string at) =>
        WriteAsync(order, new JsonObject { ["precheckPrintedAt"] = at });

    public async ValueTask DisposeAsync()
    {
        if (_feed is not null)
        {
            _feed.OrderMessage -= OnOrderMessage;
            _feed.ConnectedChanged -= OnConnected;
        }
        await _life.CancelAsync().ConfigureAwait(false);
        if (_loop is { } loop)
            try { await loop.ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        _life.Dispose();
    }

    private async Task RefreshAsync(bool full)
    {
        // Calls while one read runs wait for it and read again: the reason they came may be newer than its start.
        try { await _refresh.WaitAsync(_life.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) { return; }
        try
        {
            var ct = _life.Token;
            var locations = full || Orders.Locations.Count == 0 ? await _locations.FetchAsync(ct).ConfigureAwait(false) : Orders.Locations;
            var names = await _menuNames.FetchAsync(false, ct).ConfigureAwait(false);
            var list = Parse(await _orders.FetchAggregateTextAsync(ct).ConfigureAwait(false));
            Publish(Orders, list, locations, names, null);
        }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { }
        catch (Exception ex)
        {
            _log?.Warn("orders", "orders feed not refreshed", ex);
            Orders = Orders with { Error = ex.Message };
            OrdersChanged?.Invoke(Orders);
        }
        finally { _refresh.Release(); }
    }

    private void Publish(OrdersUi was, IReadOnlyList<OrderSummary> all, IReadOnlyList<LocationInfo> locations, MenuNames names, string? error)
    {
        Strings = Captions(all);
        Orders = was with
        {
            Orders = [.. all.Where(o => !IsAwaiting(o))],
            AwaitingAcceptance = [.. all.Where(IsAwaiting)],
            Locations = locations,
            LocationFilter = locations.Count == 1 ? locations[0].Id : "",
            MenuNames = names,
            Error = error,
        };
        OrdersChanged?.Invoke(Orders);
    }

    /// <summary>An order from outside that the location has not accepted yet.</summary>
    private static bool IsAwaiting(OrderSummary o) => string.Equals(o.Status, "pending", StringComparison.OrdinalIgnoreCase);

    /// <summary>The orders list: an array of orders or <c>{"orders":[…]}</c>; entries without an id are dropped.</summary>
    private static IReadOnlyList<OrderSummary> Parse(string text)
    {
        var node = JsonNode.Parse(text);
        var list = node as JsonArray ?? (node as JsonObject)?["orders"] as JsonArray ?? [];
        return [.. list.OfType<JsonObject>().Select(o => GarvoraJson.Deserialize<OrderSummary>(o.ToJsonString()))
            .OfType<OrderSummary>().Where(o => o.OrderId.Length > 0)];
    }

    /// <summary>The captions the text table has for the statuses (and order types) present in the feed.</summary>
    private Dictionary<string, string> Captions(IEnumerable<OrderSummary> orders)
    {
        var captions = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var o in orders)
        {
            var status = (o.Status ?? "new").Trim().ToLowerInvariant();
            foreach (var key in new[] { "status." + status, o.OrderType is { Length: > 0 } t ? "status." + t.Trim().ToLowerInvariant() + "." + status : null })
                if (key is not null && !captions.ContainsKey(key) && _text[key] is { Length: > 0 } caption && caption != key)
                    captions[key] = caption;
        }
        return captions;
    }

    private async Task<SignalResult> WriteAsync(OrderSummary order, JsonObject patch)
    {
        if (_options.ReadOnly || !await _writerTrust(false, _life.Token).ConfigureAwait(false))
            return new SignalResult(false, "failed");
        if ((ActingStaff?.Sub ?? _mySub) is { } by) patch["updatedBy"] = by;
        return await Actions.UpdateOrderFieldsAsync(OrderFolder(order.LocationId), order.OrderId, patch, _life.Token).ConfigureAwait(false);
    }

    private async Task LoadDetailAsync(OrderSummary order, string folder)
    {
        try
        {
            var file = await _orders.FetchOrderDetailsAsync(folder, order.OrderId, _life.Token).ConfigureAwait(false);
            if (Detail.Summary?.OrderId == order.OrderId) SetDetail(Detail with { Order = file });
        }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { }
        catch (Exception ex)
        {
            _log?.Warn("orders", $"order {order.OrderId} not read", ex);
        }
    }

    private void SetDetail(DetailUi detail)
    {
        Detail = detail;
        DetailChanged?.Invoke(detail);
    }

    private void OnOrderMessage(WsMessage message) => _ = RefreshAsync();

    private void OnConnected(bool connected)
    {
        FeedStateChanged?.Invoke(FeedState);
        if (connected) _ = RefreshAsync();
    }

    private async Task PollAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            await Task.Delay(FeedState == WsState.Open ? _pollLive : _pollOffline, ct).ConfigureAwait(false);
            await RefreshAsync(full: false).ConfigureAwait(false);
        }
    }
}
