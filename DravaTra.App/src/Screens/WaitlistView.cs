/*
 * Shows a session-wide waiting list of guests as a side sheet, where staff add guests, invite
 * them, mark no-shows, requeue or remove them, and seat a guest at a free table. Queue state lives
 * in one controller per session, and the view rebuilds its whole body from that controller's
 * current state on each Render. Render runs on controller state changes, on hall and order changes
 * while a seat picker is open, and on a 30-second timer that keeps wait times and no-show
 * countdowns current. The only local view state is the open form draft, the entry whose picker is
 * open, and the history toggle.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Data;
using DravaTra.Hall;
using DravaTra.Hall.Waitlist;

namespace DravaTra.App.Screens;

/// <summary>
/// Гость — живая очередь: добавить, пригласить, посадить за свободный стол.
/// Ждёт → Зовётся → Сел / Не пришёл. Таймер неявки: 0 — ⚠.
///
/// Запись только онлайн; оффлайн — последний снимок, только чтение.
/// </summary>
public sealed class WaitlistView : UserControl, IPosSheet
{
	// Контроллер — общий на сессию: окно и карта стола обязаны видеть ОДНО состояние
	// (очередь, занятость столов, глобальная occupancy). Свой экземпляр только здесь →
	// расхождение + лишний слой тиков.
	private static readonly ConditionalWeakTable<PosSession, WaitlistController> Controllers = new();

	/// <summary>
	/// Returns the controller tied to this session and creates it on the first call; the weak table
	/// lets the controller go away with the session. The reservations repository is built once per
	/// controller and captured by the fetch delegate, and the online check runs each time the
	/// delegate is invoked.
	/// </summary>
	internal static WaitlistController ControllerFor(PosSession session) =>
		Controllers.GetValue(session, static s =>
		{
			ReservationsRepository rsv = new(s.Storage, s.Auth.Sessions);
			return WaitlistController.ForHall(
				new WaitlistRepository(s.Storage, s.Auth.Sessions),
				s.Hall,
				(loc, ct) => rsv.FetchReservationsAsync(loc, ct),
				() => s.Network.IsOnline());
		});
	private readonly WaitlistController _wl;
	private readonly WaitlistTexts _t;
	private readonly PosShell _shell;
	private readonly TextBox _name;
	private readonly TextBox _party;
	private readonly TextBox _phone;
	private readonly TextBox _quoted;
	private readonly TextBox _comment;
	private readonly StackPanel _body = new();
	/// <summary>
	/// Non-null while the add form is open; it is the base entry that SubmitAsync fills from the
	/// text boxes.
	/// </summary>
	private WaitlistEntry? _draft;
	/// <summary>
	/// Id of the entry whose seat picker is open; a single id means at most one picker at a time.
	/// </summary>
	private string? _seatingId;
	private bool _showHistory;
	private readonly System.Windows.Threading.DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };

	public WaitlistView(PosShell shell)
	{
		_shell = shell;
		_wl = ControllerFor(shell.Session);
		_t = WaitlistTexts.ForLocale(shell.Session.Locale);
		// The form boxes are created once and reused across every Render, so text typed into the
		// form survives the full rebuild of the body.
		_name = Ux.Input(Ux.Id("pos-waitlist-form-name"), _t.FName, "", false, false, 120);
		_party = Ux.Input(Ux.Id("pos-waitlist-form-party"), _t.FParty, "2", true, false, 2);
		_phone = Ux.Input(Ux.Id("pos-waitlist-form-phone"), _t.FPhone, "", false, false, 40);
		_quoted = Ux.Input(Ux.Id("pos-waitlist-form-quoted"), _t.FQuoted, "0", true, false, 3);
		_comment = Ux.Input(Ux.Id("pos-waitlist-form-comment"), _t.FComment, "", false, false, 500);
		Content = PosSheet.Frame("📋 " + _t.Title, _body, () => shell.Close(this), "pos-waitlist-sheet");
		// A refresh starts only when no draft is open, and it is not awaited. Render runs on every
		// tick anyway, recomputing waited minutes and no-show timers from the clock.
		_tick.Tick += (_, _) =>
		{
			if (_draft == null) _wl.RefreshAsync(shell.Session.Life);
			Render();
		};
		Loaded += (_, _) =>
		{
			// Handlers are added on Loaded and removed on Unloaded in matching pairs. The session
			// objects outlive the sheet, so a missing removal would keep a closed view receiving
			// events.
			_wl.State.Changed += OnState;
			shell.Session.Hall.State.Changed += OnHall;
			// Посадка из карты/монитора: стол могли занять мимо окна.
			shell.Session.Monitor.OrdersChanged += OnOrders;
			_tick.Start();
			// Истечение/сработка без нового снимка: лента обновляется из состояния, а
			// когда её нет — только здесь (раз в 30 с). Свежий снимок всё равно перерисует.
			Render();
		};
		Unloaded += (_, _) =>
		{
			_wl.State.Changed -= OnState;
			shell.Session.Hall.State.Changed -= OnHall;
			shell.Session.Monitor.OrdersChanged -= OnOrders;
			_tick.Stop();
		};
	}

	/// <summary>Открыть лист. Данные подтягиваем, пока лист собирается.</summary>
	internal static void Open(PosShell shell)
	{
		// Nothing opens without a current location. The controller load and the hall load start
		// without being awaited, before the sheet is built, so the sheet first shows whatever
		// state is present and redraws when Changed fires.
		string? loc = shell.Session.CurrentLocation?.Id;
		if (loc == null) return;
		ControllerFor(shell.Session).OpenAsync(loc, shell.Session.Life);
		// Карта стола — отдельный срез: стол могли занять/освободить, пока вкладка была закрыта.
		if (shell.Session.Hall.State.Value.LocationId != loc || shell.Session.Hall.State.Value.TableCodes.Count == 0)
			shell.Session.Hall.OpenAsync(loc, shell.Session.Life);
		shell.Open(new WaitlistView(shell), "waitlist", SheetPlacement.Right, 600);
	}

	/// <summary>
	/// Changes are posted to the dispatcher rather than rendered inline, so Render runs on the UI
	/// thread.
	/// </summary>
	private void OnState(WaitlistUiState _) => Dispatcher.BeginInvoke(Render);

	/// <summary>
	/// Only the seat picker reads hall and order state, so without an open picker these changes
	/// trigger no redraw.
	/// </summary>
	private void OnHall(HallPanelUiState _) => Dispatcher.BeginInvoke(() => { if (_seatingId != null) Render(); });

	private void OnOrders(OrdersUi _) => Dispatcher.BeginInvoke(() => { if (_seatingId != null) Render(); });

	// ===================== Панель =====================

	public bool OnBack()
	{
		// Back closes the innermost layer first: an open seat picker, then the add form. Returning
		// false means nothing here was left to close.
		if (_seatingId != null)
		{
			_seatingId = null;
			Render();
			return true;
		}

		if (_draft != null)
		{
			_draft = null;
			Render();
			return true;
		}

		return false;
	}

	public bool OnEnter()
	{
		// Enter submits only while the add form is open; the submit task is not awaited, and true
		// marks the key as handled.
		if (_draft == null) return false;
		_ = SubmitAsync();
		return true;
	}

	/// <summary>
	/// Current time in Unix milliseconds, passed to WaitlistLogic for waited minutes, no-show
	/// timers and table availability.
	/// </summary>
	private long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

	private void Render()
	{
		WaitlistUiState s = _wl.State.Value;
		long now = Now();
		// CanWrite gates every write: the add button, the save button and, through busy, every row
		// action.
		bool online = _wl.CanWrite;
		_body.Children.Clear();
		// Поля формы переиспользуются между перерисовками: сначала отцепить их
		// от прежнего родителя.
		Detach(_name, _party, _phone, _quoted, _comment);

		// The warning banner shows when writes are off or the state comes from a saved copy. When
		// a copy time exists, the banner also says when that copy was made.
		if (!online || s.CopyAtMs != null)
			_body.Children.Add(Spaced(Ux.Banner(s.CopyAtMs is long copyAt ? _t.OfflineReadOnly + " · " + Ux.CopyFrom(copyAt) : _t.OfflineReadOnly, BannerTone.Warning, "pos-waitlist-offline")));

		if (s.LoadFailed)
		{
			Button retry = Ux.Button(PosAppStrings.PosOnlineRetry, Ux.Id("pos-waitlist-retry"),
				() => _wl.RefreshAsync(_shell.Session.Life));
			_body.Children.Add(Spaced(Ux.Group("pos-waitlist-load-failed",
				Ux.Split(ScreenTone.Error(PosAppStrings.SyncLoadFailed, "Garvora.Text.Caption"), retry),
				PosAppStrings.SyncLoadFailed)));
		}

		// A mapped error is shown with a cancel button that calls ClearError.
		string? err = ErrorText(s);
		if (err != null)
			_body.Children.Add(Spaced(Ux.Group("pos-waitlist-error",
				Ux.Split(ScreenTone.Error(err, "Garvora.Text.Caption"),
					Ux.Button(PosAppStrings.PosCancel, null, _wl.ClearError)),
				err)));

		if (s.SeatedTable is { } sat)
			_body.Children.Add(Spaced(Ux.Group("pos-waitlist-seated",
				Ux.Split(ScreenTone.Toned("✓ " + _t.SeatedToast + " · 🪑 " + sat, "Pos.SuccessText", "Garvora.Text.Caption", true),
					Ux.Button(PosAppStrings.PosCancel, null, _wl.ClearSeated)),
				_t.SeatedToast)));

		// Only active entries form the queue, so the count in the summary excludes history.
		IReadOnlyList<WaitlistEntry> queue = WaitlistLogic.Active(s.File.Entries);
		DockPanel topRow = new() { Margin = new Thickness(0, 4, 0, 8) };
		ToggleButton history = Ux.Chip(_t.HistoryToggle, _showHistory, Ux.Id("pos-waitlist-history"), () =>
		{
			_showHistory = !_showHistory;
			Render();
		});
		DockPanel.SetDock(history, Dock.Right);
		topRow.Children.Add(history);
		Button add = Ux.Button("＋ " + _t.AddBtn, Ux.Id("pos-waitlist-add"),
			() => OpenForm(), ButtonKind.Primary, enabled: online && _draft == null && s.LocationId != null);
		add.HorizontalAlignment = HorizontalAlignment.Left;
		TextBlock summary = Ux.Caption($"{_t.QueuedCount}: {queue.Count}");
		summary.VerticalAlignment = VerticalAlignment.Center;
		summary.Margin = new Thickness(12, 0, 0, 0);
		topRow.Children.Add(Ux.Row(add, summary));
		_body.Children.Add(topRow);

		if (_draft != null)
			_body.Children.Add(Form(s, online));

		// While a load is running the empty placeholder is not shown, even when the queue is
		// empty.
		if (queue.Count == 0 && !s.Loading)
		{
			StackPanel empty = Ux.Column(4, Ux.Text(_t.Empty, "Garvora.Text.Body", null, true, true), Ux.Muted(_t.EmptyHint));
			empty.Margin = new Thickness(0, 16, 0, 16);
			_body.Children.Add(Ux.Group("pos-waitlist-empty", empty, _t.Empty));
		}
		foreach (WaitlistEntry e in queue)
		{
			_body.Children.Add(EntryRow(e, s, now, online));
			_body.Children.Add(Ux.Divider());
		}

		if (_showHistory)
		{
			// History rows reuse EntryRow, so they get the same pill and metadata, plus whichever
			// actions their status allows, such as requeue for a no-show.
			IReadOnlyList<WaitlistEntry> hist = WaitlistLogic.History(s.File.Entries);
			if (hist.Count > 0) _body.Children.Add(Spaced(Ux.Section(_t.HistoryToggle)));
			foreach (WaitlistEntry e in hist)
			{
				_body.Children.Add(EntryRow(e, s, now, online));
				_body.Children.Add(Ux.Divider());
			}
		}
	}

	/// <summary>
	/// Absent or unlisted error kinds map to null, and no error group is drawn. SeatPartial puts
	/// ErrorTable into the "table" placeholder, or an empty string when there is none.
	/// </summary>
	private string? ErrorText(WaitlistUiState s) => s.Error switch
	{
		WaitlistError.SaveFailed => _t.SaveError,
		WaitlistError.Offline => _t.OfflineReadOnly,
		WaitlistError.NameRequired => _t.NameRequired,
		WaitlistError.SeatPartial => WaitlistTexts.Fill(_t.SeatPartial, "table", s.ErrorTable ?? ""),
		_ => null,
	};

	private void OpenForm()
	{
		// Each new draft comes from the controller, and the boxes are reset to the same defaults
		// the constructor set: party 2, quoted 0. Focus is posted at Input priority so it runs
		// after Render has placed the name box in the new form.
		_draft = _wl.NewDraft();
		_name.Text = "";
		_party.Text = "2";
		_phone.Text = "";
		_quoted.Text = "0";
		_comment.Text = "";
		Render();
		Dispatcher.BeginInvoke(() => _name.Focus(), System.Windows.Threading.DispatcherPriority.Input);
	}

	private UIElement Form(WaitlistUiState s, bool online)
	{
		StackPanel form = new();
		form.Children.Add(Ux.Labeled(_t.FName, _name));
		Grid pair = new();
		pair.ColumnDefinitions.Add(new ColumnDefinition());
		// A fixed 12-unit gutter column; party stays in column 0 by default and quoted goes in
		// column 2.
		pair.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
		pair.ColumnDefinitions.Add(new ColumnDefinition());
		StackPanel party = Ux.Labeled(_t.FParty, _party);
		StackPanel quoted = Ux.Labeled(_t.FQuoted, _quoted);
		Grid.SetColumn(quoted, 2);
		pair.Children.Add(party);
		pair.Children.Add(quoted);
		form.Children.Add(pair);
		form.Children.Add(Ux.Labeled(_t.FPhone, _phone));
		form.Children.Add(Ux.Labeled(_t.FComment, _comment));
		Button save = Ux.Button(_t.FormSave, Ux.Id("pos-waitlist-form-save"),
			() => _ = SubmitAsync(), ButtonKind.Primary, online && !s.Adding);
		Button cancel = Ux.Button(_t.FormCancel, Ux.Id("pos-waitlist-form-cancel"), () =>
		{
			_draft = null;
			_wl.ClearError();
			Render();
		}, ButtonKind.Quiet);
		form.Children.Add(PosSheet.Actions(cancel, save));
		Border card = new() { Child = form, Margin = new Thickness(0, 0, 0, 8) };
		card.SetResourceReference(StyleProperty, "Pos.Surface");
		return Ux.Group("pos-waitlist-form", card, _t.AddBtn);
	}

	private async Task SubmitAsync()
	{
		// The draft is captured before any await, and the method returns if the form is already
		// closed. Unparsable input falls back to a default: party "abc" becomes 2, quoted ""
		// becomes 0.
		WaitlistEntry? draft = _draft;
		if (draft == null) return;
		WaitlistEntry entry = draft with
		{
			Name = _name.Text,
			Phone = _phone.Text,
			PartySize = int.TryParse(_party.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int party) ? party : 2,
			QuotedWaitMin = int.TryParse(_quoted.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int quoted) ? quoted : 0,
			Comment = _comment.Text,
		};
		// The draft is cleared only when AddAsync reports success. Otherwise the form stays open
		// with the typed text, and Render shows any error the controller set in its state.
		if (await _wl.AddAsync(entry, _shell.Session.Life)) _draft = null;
		Render();
	}

	private UIElement EntryRow(WaitlistEntry e, WaitlistUiState s, long now, bool online)
	{
		// Busy disables every button in the row; being offline counts as busy, so rows are
		// read-only offline.
		bool busy = s.BusyIds.Contains(e.Id) || !online;
		StackPanel row = new() { Margin = new Thickness(0, 8, 0, 8) };
		// The ticket prefix appears only for positive ticket numbers.
		string ticket = e.TicketNo > 0 ? $"№{e.TicketNo}  " : "";
		row.Children.Add(Ux.Split(
			Ux.Text($"{ticket}{e.Name} · {e.PartySize} {_t.PeopleShort}", "Garvora.Text.Body", null, true, true),
			StatusPill(e)));

		List<string> meta = new();
		if (WaitlistStatus.IsActive(e.Status))
			meta.Add($"⏱ {_t.WaitingFor} {WaitlistLogic.WaitedMinutes(e, now)} {_t.MinShort}");
		if (e.QuotedWaitMin > 0)
			meta.Add($"{_t.QuotedShort} {e.QuotedWaitMin} {_t.MinShort}");
		if (!string.IsNullOrWhiteSpace(e.Phone))
			meta.Add("📞 " + e.Phone);
		if (!string.IsNullOrEmpty(e.TableLabel))
			meta.Add("🪑 " + e.TableLabel);
		// Entries closed automatically get an extra marker in the metadata line.
		if (e.ClosedBy == "auto")
			meta.Add(_t.AutoClosed);
		if (meta.Count > 0)
			row.Children.Add(Ux.Caption(string.Join(" · ", meta)));
		if (!string.IsNullOrWhiteSpace(e.Comment))
			row.Children.Add(Ux.Caption("💬 " + e.Comment));

		// A null result means no timer applies to this entry. At zero or below, for example -3,
		// the row shows the due warning instead of a minute count.
		if (WaitlistLogic.NoShowMinutesLeft(e, now, s.File.Settings.NoShowMin) is int left)
		{
			TextBlock timer = left <= 0
				? ScreenTone.Toned("⚠ " + _t.NoShowDue, "Pos.DangerText", "Garvora.Text.Caption", true)
				: ScreenTone.Toned($"⏳ {left} {_t.MinShort}", "Pos.WarningText", "Garvora.Text.Caption", false);
			row.Children.Add(Ux.Group("pos-waitlist-timer-" + e.Id, timer, timer.Text));
		}

		WrapPanel actions = new() { Margin = new Thickness(0, 6, 0, 0) };
		CancellationToken ct = _shell.Session.Life;
		// Actions by status: queued offers invite; any active status offers seat and remove;
		// invited adds no-show; invited, no_show and cancelled offer requeue.
		if (e.Status == "queued")
			actions.Children.Add(Spaced(Ux.Button(_t.ActInvite, Ux.Id("pos-waitlist-invite-" + e.Id),
				() => _wl.InviteAsync(e, ct), ButtonKind.Normal, !busy)));
		if (WaitlistStatus.IsActive(e.Status))
		{
			actions.Children.Add(Spaced(Ux.Button("🪑 " + _t.ActSeat, Ux.Id("pos-waitlist-seat-" + e.Id), () =>
			{
				// Pressing seat on the entry whose picker is open closes the picker; pressing it
				// on another entry moves the single picker there.
				_seatingId = _seatingId == e.Id ? null : e.Id;
				Render();
			}, ButtonKind.Primary, !busy)));
			if (e.Status == "invited")
				actions.Children.Add(Spaced(Ux.Button(_t.ActNoShow, Ux.Id("pos-waitlist-noshow-" + e.Id),
					() => _wl.NoShowAsync(e, ct), ButtonKind.Normal, !busy)));
			actions.Children.Add(Spaced(Ux.Button(_t.ActRemove, Ux.Id("pos-waitlist-remove-" + e.Id),
				() => _wl.RemoveAsync(e, ct), ButtonKind.Quiet, !busy)));
		}
		if (e.Status is "invited" or "no_show" or "cancelled")
			actions.Children.Add(Spaced(Ux.Button(_t.ActRequeue, Ux.Id("pos-waitlist-requeue-" + e.Id),
				() => _wl.RequeueAsync(e, ct), ButtonKind.Quiet, !busy)));
		if (actions.Children.Count > 0)
			row.Children.Add(actions);

		// The picker is drawn only while the entry is still active, so it disappears once the
		// entry leaves the active set.
		if (_seatingId == e.Id && WaitlistStatus.IsActive(e.Status))
			row.Children.Add(SeatPicker(e, now, busy));
		return Ux.Group("pos-waitlist-row-" + e.Id, row, e.Name);
	}

	/// <summary>
	/// Maps a status to its label and theme keys. Any other status, including cancelled, falls to
	/// the muted arm, labelled as left when ClosedBy is auto.
	/// </summary>
	private UIElement StatusPill(WaitlistEntry e)
	{
		(string text, string foreground, string background) = e.Status switch
		{
			"queued" => (_t.StQueued, "Pos.OnInfo", "Pos.Info"),
			"invited" => (_t.StInvited, "Pos.OnWarning", "Pos.Warning"),
			"seated" => (_t.StSeated, "Pos.OnSuccess", "Pos.Success"),
			"no_show" => (_t.StNoShow, "Pos.OnDanger", "Pos.Danger"),
			_ => (e.ClosedBy == "auto" ? _t.StLeft : _t.StCancelled, "Pos.TextMuted", "Pos.DisabledBg"),
		};
		return ScreenTone.Pill(text, foreground, background, null);
	}

	private UIElement SeatPicker(WaitlistEntry e, long now, bool busy)
	{
		// Free tables come from the hall snapshot plus open orders at this location. When the hall
		// state belongs to another location, the floorplan and codes are replaced by null and an
		// empty array, so no tables from that location are offered.
		HallPanelUiState hall = _shell.Session.Hall.State.Value;
		string? loc = _wl.State.Value.LocationId;
		IEnumerable<OrderSummary> open = _shell.Session.Monitor.Orders.Orders
			.Where(o => o.LocationId == loc && HallLogic.IsOpenOrderStatus(o.Status));
		bool sameLocation = hall.LocationId == loc;
		IReadOnlyList<WaitlistFreeTable> free = WaitlistLogic.FreeTables(
			sameLocation ? hall.Floorplan : null,
			open,
			hall.Reservations,
			sameLocation ? hall.TableCodes : Array.Empty<TableCode>(),
			hall.TableStatusDoc,
			now);
		// Upcoming reservations keyed by table code id; they label table buttons and steer
		// SuggestTable.
		IReadOnlyDictionary<string, WaitlistSoonReserved> soon =
			WaitlistLogic.SoonReserved(hall.Reservations, _wl.State.Value.File.Settings.DefaultTurnMin, now, 120);
		WaitlistFreeTable? suggested = WaitlistLogic.SuggestTable(free, e.PartySize, soon);

		StackPanel picker = new() { Margin = new Thickness(0, 8, 0, 0) };
		picker.Children.Add(Ux.Caption(_t.SeatTitle));
		if (free.Count == 0)
		{
			picker.Children.Add(Ux.Group("pos-waitlist-no-tables", Ux.Muted(_t.NoFreeTables), _t.NoFreeTables));
		}
		else
		{
			WrapPanel tables = new() { Margin = new Thickness(0, 4, 0, 0) };
			foreach (WaitlistFreeTable t in free)
			{
				string label = "🪑 " + t.Label + (t.Seats > 0 ? $" · {t.Seats} {_t.SeatsShort}" : "");
				if (soon.TryGetValue(t.CodeId, out WaitlistSoonReserved rsv))
					label = label + " · " + WaitlistTexts.Fill(_t.SeatSoonRsv, "time", Hm(rsv.Start));
				// The suggested table is drawn as primary. A table whose known seat count is below
				// the party size is disabled, for example 4 seats for a party of 6; a seat count
				// of 0 or less counts as unknown and stays enabled.
				ButtonKind kind = t == suggested ? ButtonKind.Primary : ButtonKind.Normal;
				bool fits = t.Seats <= 0 || t.Seats >= e.PartySize;
				tables.Children.Add(Spaced(Ux.Button(label, Ux.Id("pos-waitlist-table-" + e.Id + "-" + t.CodeId),
					() => _ = SeatAsync(e, t), kind, !busy && fits)));
			}
			picker.Children.Add(tables);
		}

		Border card = new() { Child = picker };
		card.SetResourceReference(StyleProperty, "Pos.Surface");
		return Ux.Group("pos-waitlist-seat-picker-" + e.Id, card, _t.SeatTitle);
	}

	private async Task SeatAsync(WaitlistEntry e, WaitlistFreeTable picked)
	{
		// A null result means the guest was not seated, and the picker stays open.
		WaitlistFreeTable? table = await _wl.SeatAsync(e, picked, _shell.Session.Life);
		if (table == null) return;
		_seatingId = null;
		// Гость сел — сразу заказ за этим столом, лист закрывается.
		if (_shell.Taking is { } taking && _wl.State.Value.LocationId is { } loc)
		{
			TableCode code = _shell.Session.Hall.State.Value.TableCodes.FirstOrDefault(c => c.Id == table.CodeId)
				?? new TableCode(table.CodeId, table.Label, loc, false, "percentage", 0);
			taking.StartOrderAt(code, loc);
			_shell.Close(this);
			return;
		}
		Render();
	}

	private static string Hm(string iso)
	{
		// Returns an empty string when the codec cannot read the timestamp; otherwise it gives
		// local 24-hour HH:mm.
		if (WaitlistCodec.Ms(iso) is not long ms) return "";
		return DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture);
	}

	private static T Spaced<T>(T e) where T : FrameworkElement
	{
		// Right and bottom margin, so chips and buttons keep gaps when they wrap.
		e.Margin = new Thickness(0, 0, 8, 6);
		return e;
	}

	/// <summary>
	/// Elements that are not FrameworkElements pass through unchanged.
	/// </summary>
	private static UIElement Spaced(UIElement e) => e is FrameworkElement fe ? Spaced(fe) : e;

	/// <summary>
	/// A WPF element can have only one parent, so adding a reused box to a new form while it still
	/// sits in the old one fails. Each box is removed from its panel, decorator or content control;
	/// any other parent kind is left as is.
	/// </summary>
	private static void Detach(params FrameworkElement[] els)
	{
		foreach (FrameworkElement el in els)
			switch (el.Parent)
			{
				case Panel p: p.Children.Remove(el); break;
				case Decorator d: d.Child = null; break;
				case ContentControl c: c.Content = null; break;
			}
	}

	/// <summary>
	/// Starts the same reload as the retry button, bound to the session's lifetime token.
	/// </summary>
	private void RetryLoad() => _wl.RefreshAsync(_shell.Session.Life);

	/// <summary>
	/// Same toggle as the history chip's handler: it flips the flag and rebuilds the body.
	/// </summary>
	private void ToggleHistory() { _showHistory = !_showHistory; Render(); }

}
