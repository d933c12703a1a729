namespace DravaTra.App.Session;

using System.Text.Json.Nodes;
using Garvora.Core.Canon;
using Garvora.Core.Storage;
using Garvora.Device;
using DravaTra.App.Strings;
using Garvora.Sync;
using static Garvora.Core.Support.CoreLogExtensions;

/// <summary>Состояние переключателя наборов станций на карточке зала.
/// <c>LocationId</c> — для какой точки прочитан <c>kds-settings.json</c>; кнопка видна только когда
/// он совпадает с текущей точкой.</summary>
public sealed record StationSetUiState(
    bool Open = false,
    bool Loading = false,
    bool Busy = false,
    string? LocationId = null,
    IReadOnlyList<SwitchableStationSet>? Sets = null,
    string? ActiveId = null,
    IReadOnlyList<string>? ClosedNames = null,
    string? Error = null)
{
    /// <summary>
    /// Null lists read as empty, so callers never need to check for null.
    /// </summary>
    public IReadOnlyList<SwitchableStationSet> OwnSets  => Sets ?? Array.Empty<SwitchableStationSet>();
    public IReadOnlyList<string>               Closed   => ClosedNames ?? Array.Empty<string>();
}

/// <summary>Переключатель наборов станций на карточке зала: читает <c>kds-settings.json</c> владельца
/// и пишет смену набора через <see cref="LocationCanonClient"/>.</summary>
public sealed class PosStationSetModel
{
    private readonly PosSession _session;
    private readonly LocationCanonClient _writer;
    private readonly Func<DateTime> _now;
    private JsonObject? _root;

    // HttpClient — общий; HttpClient.Timeout держит транспорт LocationCanonClient.
    private static readonly LocationCanonClient SharedWriter = new(new() { Timeout = Timeout.InfiniteTimeSpan });

    public StateCell<StationSetUiState> State { get; } = new(new StationSetUiState());

    public PosStationSetModel(PosSession session, LocationCanonClient? writer = null, Func<DateTime>? now = null)
    {
        _session = session;
        _writer = writer ?? SharedWriter;
        // The clock is injectable because which stations count as closed depends on the time
        // passed to ClosedStations.
        _now = now ?? (() => DateTime.Now);
    }

    private StationSetUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>Кнопка видна вошедшему пользователю вне режима станции, когда у прочитанной текущей
    /// точки есть наборы.</summary>
    public bool Visible =>
        _session.Me.Value is not null
        && !_session.StationMode.Value
        && S.OwnSets.Count > 0
        && S.LocationId is { } loc
        && loc == _session.CurrentLocation?.Id;

    /// <summary>Тихая предзагрузка набора текущей точки для подписи кнопки — фоновый вариант
    /// <see cref="OpenAsync"/>. Диалог не трогает; ошибки уходят только в warn-лог.</summary>
    public async Task WarmAsync()
    {
        // Warm-up is skipped during a switch so that its stale-tolerant read cannot publish over
        // the optimistic state.
        if (S.Busy)
        {
            return;
        }

        try
        {
            await LoadAsync(freshOnly: false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("station-set", $"наборы станций: {e.Message}");
        }
    }

    public async Task OpenAsync()
    {
        // Error is cleared on open so that a message from an earlier failure does not show over a
        // fresh load.
        S = S with { Open = true, Loading = true, Error = null };
        try
        {
            await LoadAsync(freshOnly: false);
            S = S with { Loading = false };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("station-set", $"наборы станций: {e.Message}");
            S = S with { Loading = false, Error = PosAppStrings.WinStationSetFailed };
        }
    }

    public void Dismiss()
    {
        // The dialog cannot be dismissed while a write is running; PickAsync clears Busy and
        // closes it itself on success.
        if (!S.Busy)
        {
            S = S with { Open = false, Error = null };
        }
    }

    /// <summary>Переключить набор (<c>null</c> — «без набора»). Перед записью перечитывает свежий
    /// <c>kds-settings.json</c> и строит патч от него; при успехе зеркало получает тот же патч, затем
    /// настройки перечитываются. При отказе или ошибке прежнее состояние возвращается.</summary>
    public async Task PickAsync(string? setId)
    {
        var st = S;
        // While a switch is in flight, or before any location has been read, picks are ignored;
        // this keeps a second write from racing the first.
        if (st.Busy || st.LocationId is not { } loc)
        {
            return;
        }

        // Picking the set that is already active writes nothing and just closes the dialog.
        if (setId == st.ActiveId)
        {
            Dismiss();
            return;
        }

        // Чужой/неизвестный id не пишем: набор выбирается только из списка точки.
        if (setId is not null && st.OwnSets.All(s => s.Id != setId))
        {
            return;
        }

        var name = setId is null ? null : st.OwnSets.First(s => s.Id == setId).Name;
        // The snapshot is taken before any await, because a concurrent LoadAsync can replace _root
        // while the write is in flight, and the optimistic list must come from what the user saw.
        var root0 = _root; // до await: _root пере-читается на гонке LoadAsync
        S = st with
        {
            Busy = true,
            ActiveId = setId,
            Error = null,
            ClosedNames = Optimistic(root0, loc, setId),
        };

        LocationCanonOutcome outcome;
        try
        {
            // The patch is built from a fresh read rather than the cached _root, so a stale copy
            // never overwrites another device's change; if the fresh read fails, the catch turns
            // it into WriteFailed.
            var fresh = await ReadRootAsync(freshOnly: true);
            // A null patch means the set cannot be switched for this location in the fresh
            // settings; it is reported as a failed write and nothing is sent.
            var patch = KdsStationSetSwitch.Patch(fresh?["stationSets"], loc, setId);
            outcome = patch is null
                ? LocationCanonOutcome.WriteFailed
                : (await _writer.WriteAsync(
                    _session.Auth.Sessions.Brand.ApiBase,
                    await _session.Auth.Sessions.CurrentIdTokenAsync(_session.Life),
                    "kds-settings",
                    loc,
                    patch,
                    LocationCanonClient.NewOperationId(),
                    _session.Life)).Outcome;

            // Applied ⇒ зеркало получает тот же патч, что ушёл на сервер, поверх свежего прочтения.
            if (outcome == LocationCanonOutcome.Applied)
            {
                // The mirror is rebuilt from the same fresh root and the same patch that went to
                // the server, so the fallback in the Applied branch never shows state older than
                // the write.
                _root = KdsStationSetSwitch.ApplyLocally(fresh, loc, patch);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("station-set", $"смена набора станций: {e.Message}");
            outcome = LocationCanonOutcome.WriteFailed;
        }

        switch (outcome)
        {
            case LocationCanonOutcome.Applied:
                S = S with { Busy = false, Open = false };
                _session.ShowFlash(name is null ? PosAppStrings.WinStationSetOff : PosAppStrings.WinStationSetOn(name));
                try
                {
                    await LoadAsync(freshOnly: true);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    _session.Log.Warn("station-set", $"перечитка kds-settings после смены набора: {e.Message}");
                    // If the reread fails after a successful write, the mirror patched above is
                    // published instead, so the button and closed list still reflect the new set.
                    Publish(loc, _root);
                }
                break;

            case var o:
                var error = o == LocationCanonOutcome.Denied
                    ? PosAppStrings.WinStationSetForbidden
                    : PosAppStrings.WinStationSetFailed;
                // On any outcome other than Applied, the active set and closed names roll back to
                // the snapshot taken before the optimistic update, and Busy is cleared so the
                // dialog can be used again.
                S = S with { Busy = false, ActiveId = st.ActiveId, ClosedNames = st.ClosedNames, Error = error };
                _session.ShowFlash(error);
                break;
        }
    }

    /// <summary>Закрытые станции сразу после выбора набора, до ответа сервера. Если патч к прочитанным
    /// настройкам не строится, остаётся прежний список.</summary>
    private IReadOnlyList<string> Optimistic(JsonObject? root, string loc, string? setId)
    {
        var p = KdsStationSetSwitch.Patch(root?["stationSets"], loc, setId);
        // When no patch can be built, for example with no root or an unknown set, the closed list
        // shown now is kept unchanged.
        return p is not null
            ? ClosedOf(KdsStationSetSwitch.ApplyLocally(root, loc, p), loc)
            : S.Closed;
    }

    private IReadOnlyList<string> ClosedOf(JsonObject? root, string loc) =>
        KdsStationSetSwitch.ClosedStations(root, loc, _now()).Select(c => c.Name).ToList();

    /// <param name="freshOnly">Перечитка после записи: устаревшая копия не принимается.</param>
    private async Task LoadAsync(bool freshOnly)
    {
        var loc = _session.CurrentLocation?.Id;
        // With no current location, everything is cleared to empty lists rather than null, and
        // Visible becomes false.
        if (string.IsNullOrEmpty(loc))
        {
            S = S with { LocationId = null, Sets = Array.Empty<SwitchableStationSet>(), ActiveId = null, ClosedNames = Array.Empty<string>() };
            return;
        }

        var root = await ReadRootAsync(freshOnly);
        // _root is replaced on every load, including with null when the settings file is missing.
        _root = root;
        Publish(loc, root);
    }

    private void Publish(string loc, JsonObject? root)
    {
        var sets = KdsStationSetSwitch.Switchable(root?["stationSets"], loc);
        S = S with
        {
            LocationId = loc,
            Sets = sets,
            ActiveId = sets.FirstOrDefault(s => s.Active)?.Id,
            ClosedNames = ClosedOf(root, loc),
        };
    }

    /// <summary>Канонический kds-settings.json владельца. Устаревшая копия годится всегда, кроме
    /// перечитки после записи (<paramref name="freshOnly"/>).</summary>
    private async Task<JsonObject?> ReadRootAsync(bool freshOnly)
    {
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        var bucket = _session.Auth.Sessions.Brand.DataBucket;
        var key = $"users/{owner}/kds-settings.json";
        var read = await CanonRead.ReadAsync(
            _session.Storage,
            bucket,
            key,
            null,
            _session.Life);
        // A stale copy is accepted for display, but never for the post-write reread or the
        // pre-write read. Any other state throws, and callers turn that into a warn or an error
        // message.
        return read.State switch
        {
            CopyState.Ok => KdsStationSetSwitch.ParseSettings(read.Text),
            CopyState.Stale when !freshOnly => KdsStationSetSwitch.ParseSettings(read.Text),
            // Файла настроек ещё нет: наборов нет, чтение удачно.
            CopyState.MissingBlob => null,
            _ => throw new IOException("kds-settings.json: нет ответа сети"),
        };
    }
}
