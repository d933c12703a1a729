/*
 * Drives the window shown when a sale failed to print on the fiscal register. All window state
 * sits in one StateCell of immutable FiscalErrorUiState records, and each change publishes a new
 * `with` copy through S. The Show* properties combine the guide built from the error text with
 * whether a sale record exists and whether Z was already taken, deciding which recovery buttons
 * appear. Each action checks that Busy is None, asks the confirm callback, marks a Busy stage,
 * sends fiscal commands through the session, and passes the retry outcome to ApplyRetry.
 */
using Garvora.Core.Support;

namespace DravaTra.App.Session;

// Логика окна "Не пробилось": состояние (реквизиты, признак Z, busy) — один StateCell,
// View читает model.State.Value. Touch-клик блокируется busy.
public sealed class PosFiscalErrorModel
{
	private readonly PosSession _session;
	// Какая продажа не пробилась.
	private readonly FiscalSaleRecord? _record;
	/// <summary>
	/// Called as (title, body, confirm label); a false answer aborts the action.
	/// </summary>
	private readonly Func<string, string, string, Task<bool>> _confirm;
	/// <summary>
	/// Optional separate dialog for the cancel confirmation; when null, _confirm is used instead.
	/// </summary>
	private readonly Func<string, string, string, Task<bool>>? _confirmCancel;
	public PosFiscalErrorModel(PosSession session, FiscalSaleRecord? record, string rawError,
		string context, Func<string, string, string, Task<bool>> confirm,
		Func<string, string, string, Task<bool>>? confirmCancel = null)
	{
		_session = session; _record = record; _confirm = confirm; _confirmCancel = confirmCancel;
		State = new Garvora.Device.StateCell<FiscalErrorUiState>(
			new FiscalErrorUiState { Guide = PosFiscalGuide.Guide(rawError, _session.Locale) });
		Context = context;
	}
	public Garvora.Device.StateCell<FiscalErrorUiState> State { get; }
	/// <summary>
	/// Each assignment replaces the cell's value, which is how the view sees changes.
	/// </summary>
	private FiscalErrorUiState S { get => State.Value; set => State.Value = value; }
	public string Context { get; }
	private string Lang => _session.Locale;
	public string L(string key) => PosFiscalGuide.Label(key, Lang);
	// Запись продажи есть + текст обещает retry.
	public bool ShowRetry => _record != null && S.Guide.OfferRetry;
	// Z в этом окне: рекомендация есть, Z ещё не брали.
	private bool CanZ => S.Guide.OfferZReport && !S.ZTaken;
	/// <summary>
	/// ShowZ is false whenever the combined Z-then-retry button shows, so at most one Z button
	/// appears.
	/// </summary>
	public bool ShowZThenRetry => CanZ && ShowRetry && S.Guide.OfferZThenRetry;
	public bool ShowZ => CanZ && !ShowZThenRetry;
	public bool ShowCancelThenRetry => ShowRetry && S.Guide.OfferCancelThenRetry;
	/// <summary>
	/// This button depends only on the guide code, not on OfferRetry.
	/// </summary>
	public bool ShowOpenShiftThenRetry => _record != null && S.Guide.Code == "shift_closed";
	public string OpenShiftThenRetryLabel =>
		PosFiscalOpsTexts.For(Lang).OpenShift + " · " + L("retry");
	public async Task OpenShiftThenRetryAsync()
	{
		if (S.Busy != FiscalErrorBusy.None || !ShowOpenShiftThenRetry) return;
		// Busy is set before the dialog, so a second tap while it is open is ignored. The finally
		// block clears Busy even when the user declines.
		S = S with { Busy = FiscalErrorBusy.OpenShift, OpenShiftFailed = false };
		try
		{
			if (!await _confirm(PosFiscalOpsTexts.For(Lang).OpenShift, OpenShiftThenRetryLabel, OpenShiftThenRetryLabel)) return;
			var r = await PosFiscalOps.OpenShiftThenRetryAsync(
				() => _session.FiscalOps.SendAsync(FiscalCommand.OpenShift, _record!.LocationId, null, true, null, _session.Life),
				RetryCoreAsync);
			// A null result means the shift did not open, and the window shows that failure
			// instead of a retry outcome.
			if (r == null) S = S with { OpenShiftFailed = true }; else ApplyRetry(r);
		}
		finally { S = S with { Busy = FiscalErrorBusy.None }; }
	}
	public async Task CancelThenRetryAsync()
	{
		if (S.Busy != FiscalErrorBusy.None || !ShowCancelThenRetry) return;
		if (!await (_confirmCancel ?? _confirm)(L("cancelConfirmTitle"),
			L("cancelConfirmBody"), L("cancelConfirmOk"))) return;
		// The count is captured before the increment, so the first attempt passes false and later
		// attempts pass true (0 → false, 1 → true).
		var prevCount = S.CancelTries;
		// The non-null record is guaranteed here because ShowCancelThenRetry requires ShowRetry.
		var loc = _record!.LocationId;
		S = S with { CancelFailed = false, Busy = FiscalErrorBusy.Cancel,
			CancelTries = S.CancelTries + 1 };
		var done = await PosFiscalOps.CancelStuckAsync(
			() => _session.FiscalOps.SendAsync(FiscalCommand.Status, loc, null, false, null, _session.Life),
			() => _session.FiscalOps.SendAsync(FiscalCommand.Cancel, loc, null, true, null, _session.Life),
			prevCount > 0);
		_session.Log.Info("fiscal-error", $"отмена висящего чека → повтор: отмена {(done ? "ok" : "не прошла")}");
		// A failed cancel stops before any retry.
		if (!done) { S = S with { Busy = FiscalErrorBusy.None, CancelFailed = true }; return; }
		S = S with { Busy = FiscalErrorBusy.Retry };
		var r = await RetryCoreAsync();
		ApplyRetry(r);
	}
	/// <summary>
	/// Empty parts are dropped, so without the acknowledgement and retry texts only the body
	/// remains, with no stray blank lines.
	/// </summary>
	public string ZConfirmText() => string.Join("\n\n",
		new[] { S.Guide.ZNeedsAckAtRegister ? L("zConfirmAck") : "", L("zConfirmBody"),
			ShowRetry ? L("zConfirmThenRetry") : "" }
		.Where(t => t.Length > 0));
	public async Task RetryAsync()
	{
		if (_record == null || S.Busy != FiscalErrorBusy.None) return;
		S = S with { Busy = FiscalErrorBusy.Retry };
		var r = await RetryCoreAsync();
		ApplyRetry(r);
	}
	public async Task ZAsync()
	{
		if (S.Busy != FiscalErrorBusy.None || !CanZ) return;
		var zConfirmed = await _confirm(
			L("zConfirmTitle"), ZConfirmText(), L("zConfirmOk"));
		if (!zConfirmed) return;
		S = S with { ZIssue = null, Busy = FiscalErrorBusy.Z };
		// The location comes from the sale, else the current location; with neither, Z fails
		// without sending anything.
		var loc = _record?.LocationId ?? _session.CurrentLocation?.Id;
		if (loc == null)
		{
			S = S with { Busy = FiscalErrorBusy.None, ZIssue = ZRetryStage.ZFailed };
			return;
		}
		var withRetry = ShowRetry;
		var zResult = await PosFiscalOps.ZThenRetryAsync(
			() => _session.FiscalOps.SendAsync(FiscalCommand.ZReport, loc, null, true, null, _session.Life),
			withRetry
				? async () =>
				{
					// ZTaken is set before the retry runs, so the Z button hides even if the retry
					// fails.
					S = S with { ZTaken = true, ZDone = "", Busy = FiscalErrorBusy.Retry };
					return await RetryCoreAsync();
				}
				: null);
		_session.Log.Info("fiscal-error", $"Z+повтор: {zResult.Stage}{(zResult.Z.ErrorText != null ? $" — {zResult.Z.ErrorText}" : "")}");
		// After ZFailed or ZUnknown, ZTaken stays false and Z can be offered again. Any other
		// stage carries a retry result.
		switch (zResult.Stage)
		{
			case ZRetryStage.ZFailed:
			case ZRetryStage.ZUnknown:
				S = S with { Busy = FiscalErrorBusy.None, ZIssue = zResult.Stage }; break;
			case ZRetryStage.ZDoneNoRetry:
				S = S with { Busy = FiscalErrorBusy.None, ZTaken = true,
					ZDone = zResult.ZNumber ?? "" };
				break;
			default:
				S = S with { ZTaken = true, ZDone = zResult.ZNumber ?? "" };
				ApplyRetry(zResult.Retry); break;
		}
	}
	// Сообщение Z-ветви — с подтверждённым номером, если он есть.
	public string ZDoneText() => L("zDone").Replace("{n}",
		string.IsNullOrEmpty(S.ZDone) ? "" : " №" + S.ZDone, StringComparison.Ordinal);
	// Retry — повтор продажи через FiscalOps.RetrySaleAsync; сбой (кроме отмены) — Unknown.
	private async Task<FiscalOpResult> RetryCoreAsync()
	{
		// Non-cancellation exceptions become Unknown with the message. Cancellation still
		// propagates.
		try { return await _session.FiscalOps.RetrySaleAsync(_record!, _record!.IsRefund, null, _session.Life); }
		catch (Exception ex) when (ex is not OperationCanceledException) { return new FiscalOpResult.Unknown(ex.Message, FiscalOpVia.Local); }
	}
	private void ApplyRetry(FiscalOpResult r)
	{
		switch (r)
		{
			case FiscalOpResult.Ok ok:
				// Пробило — retry-запись больше не нужна.
				_session.FiscalSales.Forget(_record!.OpId);
				S = S with { Busy = FiscalErrorBusy.None,
					Printed = ok.Number ?? "", Done = true };
				break;
			case FiscalOpResult.Unknown u:
				// The rebuilt guide recomputes every Show* flag against the new error.
				S = S with { Busy = FiscalErrorBusy.None,
					Guide = PosFiscalGuide.Guide(u.Reason, Lang) };
				break;
			default:
				S = S with { Busy = FiscalErrorBusy.None,
					Guide = PosFiscalGuide.Guide(r.ErrorText, Lang) };
				break;
		}
	}
}
