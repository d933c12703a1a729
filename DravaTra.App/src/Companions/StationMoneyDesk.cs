using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using DravaTra.App.Session;

namespace DravaTra.App.Companions
{
	/// <summary>
	/// The station's money desk: shows the station's intents and sends the cashier's decisions.
	///
	/// Three rules:
	/// <list type="number">
	/// <item><description>One POST per user action; the result is re-read by name instead of
	/// being retried.</description></item>
	/// <item><description><c>outcome_unknown</c> never means issued; it is closed only by an
	/// explicit reconcile with evidence.</description></item>
	/// <item><description>No pairing or no staff session, no money call.</description></item>
	/// </list>
	/// </summary>
	public sealed class StationMoneyDesk
	{
		/// <summary>The intent journal, read by name.</summary>
		public const string IntentsPath = "/station/v1/intents/";

		/// <summary>Snapshot with the entities and the authority epoch.</summary>
		public const string SnapshotPath = "/station/v1/snapshot";

		/// <summary>
		/// This caps only what the view shows; the remembered set itself is not trimmed.
		/// </summary>
		private const int KeepIntents = 40;

		private readonly PosStationApi _api;
		private readonly PosStationCompanion _companion;

		public const int MaxEvidenceBytes = 600;

		private readonly object _sync = new();
		/// <summary>
		/// Keyed by intent id with ordinal comparison. A later read of the same id replaces the
		/// earlier one, and nothing is ever removed.
		/// </summary>
		private readonly Dictionary<string, StationIntentView> _seen = new(StringComparer.Ordinal);
		private StationMoneyView _view = new();

		public StationMoneyDesk(PosStationApi api, PosStationCompanion companion)
		{
			_api = api;
			_companion = companion;
		}

		public StationMoneyView View
		{
			// Pairing and sign-in are recomputed from the companion on every read, so they never
			// lag the stored view.
			get { lock (_sync) { return Decorate(_view); } }
		}

		public event Action<StationMoneyView>? Changed;

		private StationMoneyView Decorate(StationMoneyView v)
		{
			StationGrant? grant = _companion?.Grant;
			return v with
			{
				Paired = _companion?.Identity != null,
				SignedIn = grant != null,
				ActorId = grant?.ActorId,
				CanApprove = grant?.Has("intents.approve") == true,
				Intents = _seen.Values
					.OrderBy(Rank).ThenByDescending(i => i.IntentId, StringComparer.Ordinal)
					.Take(KeepIntents).ToList()
			};
		}

		// What the cashier has to do bubbles to the top.
		private static int Rank(StationIntentView i)
			=> i.AwaitsCashier ? 0 : i.OutcomeUnknown ? 1 : i.InProgress ? 2 : 3;

		private void Set(Func<StationMoneyView, StationMoneyView> fn)
		{
			StationMoneyView shown;
			// The view is decorated under the lock, but Changed is raised after the lock is
			// released, so handlers never run while holding it.
			lock (_sync) { _view = fn(_view); shown = Decorate(_view); }
			Changed?.Invoke(shown);
		}

		private void Remember(StationIntentView i)
		{
			lock (_sync) { _seen[i.IntentId] = i; }
		}

		// -------------------------------------------------------------- journal

		/// <summary>
		/// Read the snapshot first (so an intent seen now is remembered after it clears), then
		/// re-read each intent that is not final by name.
		/// </summary>
		public async Task RefreshAsync(CancellationToken ct = default)
		{
			StationReply snap = await _api.SendAsync(HttpMethod.Get, SnapshotPath, ct: ct).ConfigureAwait(false);
			bool supported = false;
			long epoch = 1L;
			string? error = null;
			// A non-200 reply without a transport failure leaves the list unsupported but sets no
			// error.
			if (snap.Http == 200 && snap.Body is { } body)
			{
				supported = true;
				// When authorityEpoch is absent, the epoch falls back to 1.
				epoch = PosStationApi.Long(body, "authorityEpoch") ?? 1L;
				foreach (var i in IntentsOfSnapshot(body)) Remember(i);
			}
			else if (snap.Transport) error = snap.Code;

			List<string> ids;
			// The ids are copied under the lock so the reads below run without holding it. Intents
			// that are final are never re-read.
			lock (_sync) ids = _seen.Values.Where(i => !i.Final).Select(i => i.IntentId).ToList();
			foreach (var id in ids)
			{
				var (r, i) = await ReadAsync(id, ct).ConfigureAwait(false);
				if (i != null) Remember(i);
				else if (r.Transport) { error = r.Code; break; }
			}
			Set(v => v with { ListSupported = supported, AuthorityEpoch = epoch, Error = error });
		}

		/// <summary>Intents carried by a snapshot body: the entities whose key starts with
		/// <c>intent/</c>.</summary>
		public static IReadOnlyList<StationIntentView> IntentsOfSnapshot(JsonObject snapshot)
		{
			var list = new List<StationIntentView>();
			if (snapshot["entities"] is not JsonArray entities) return list;
			foreach (var node in entities)
			{
				if (node is not JsonObject item) continue;
				var key = PosStationApi.Str(item, "key");
				if (key == null || !key.StartsWith("intent/", StringComparison.Ordinal)) continue;
				var parsed = StationIntentView.Parse(item["value"] as JsonObject);
				if (parsed != null) list.Add(parsed);
			}
			return list;
		}

		/// <summary>One intent by name.</summary>
		public async Task<(StationReply reply, StationIntentView? intent)> ReadAsync(string intentId, CancellationToken ct = default)
		{
			intentId = intentId.Trim();
			// Checked after trimming: 1 to 200 characters and no '/', so the escaped name stays
			// one path segment. A refused name gets a local 400 reply and sends no request.
			if (intentId.Length > 200 || intentId.Length == 0 || intentId.Contains('/'))
				return (new StationReply(400, "rejected", "invalid_command", null, null), null);
			var reply = await _api.SendAsync(HttpMethod.Get, IntentsPath + Uri.EscapeDataString(intentId), ct: ct).ConfigureAwait(false);
			return (reply, reply.Http == 200 ? StationIntentView.Parse(reply.Body) : null);
		}

		/// <summary>Look one intent up by name and show it.</summary>
		public async Task LookupAsync(string intentId, CancellationToken ct = default)
		{
			var (r, it) = await ReadAsync(intentId, ct).ConfigureAwait(false);
			if (it != null) Remember(it);
			Set(v =>
			{
				// With no intent, the reply's own code is used first. Otherwise it is
				// "unreachable" on a transport failure, else "unknown_entity".
				var n = v with { Error = it == null ? r.Code ?? (r.Transport ? "unreachable" : "unknown_entity") : null, Notice = null };
				return n;
			});
		}

		// ---------------------------------------------------------- the buttons

		/// <summary>Approve an intent. One POST; the result is re-read by name.</summary>
		public Task<StationStep> ApproveAsync(string intentId, CancellationToken ct = default)
			=> CommandAsync("intent.approve", intentId, Empty(), intentId, ct);

		/// <summary>Reject an intent. One POST; the result is re-read by name.</summary>
		public Task<StationStep> RejectAsync(string intentId, CancellationToken ct = default)
			=> CommandAsync("intent.reject", intentId, Empty(), intentId, ct);

		/// <summary>Close an open intent as issued or not issued, with the cashier's evidence.</summary>
		public Task<StationStep> ReconcileAsync(string intentId, string outcome, string evidence, CancellationToken ct = default)
		{
			if (outcome is not ("issued" or "not_issued"))
				return Task.FromResult(Fail("invalid_command"));
			var note = (evidence ?? "").Trim();
			if (note.Length == 0) return Task.FromResult(Fail("money_evidence_required"));
			// The limit counts UTF-8 bytes, not characters. For example, 300 two-byte characters
			// make 600 bytes and pass; 301 fail.
			if (Encoding.UTF8.GetByteCount(note) > MaxEvidenceBytes) return Task.FromResult(Fail("money_evidence_too_long"));
			var payload = Empty();
			payload["outcome"] = outcome;
			payload["evidence"] = note;
			return CommandAsync("intent.reconcile", intentId, payload, intentId, ct);
		}

		/// <summary>Ask the fiscal service for a receipt.</summary>
		public Task<StationStep> RequestReceiptAsync(string settlementId, long? amountMinor, CancellationToken ct = default)
			=> CommandAsync("fiscal.request", settlementId, Amount(amountMinor), null, ct);

		/// <summary>Ask a connected till to take the payment.</summary>
		public Task<StationStep> RequestPaymentAsync(string settlementId, long? amountMinor, CancellationToken ct = default)
			=> CommandAsync("payment.request", settlementId, Amount(amountMinor), null, ct);

		/// <summary>Close a settlement.</summary>
		public Task<StationStep> CloseAsync(string settlementId, CancellationToken ct = default)
			=> CommandAsync("settlement.close", settlementId, Empty(), null, ct);

		private static Dictionary<string, object?> Empty() => new(StringComparer.Ordinal);

		private static Dictionary<string, object?> Amount(long? minor)
		{
			var p = Empty();
			// A null amount leaves amountMinor out of the payload entirely.
			if (minor is long v) p["amountMinor"] = v;
			return p;
		}

		private async Task<StationStep> CommandAsync(string kind, string entityId, Dictionary<string, object?> payload, string? readBack, CancellationToken ct)
		{
			// These checks return before Busy is set, so a refused call never shows the desk as
			// busy.
			if (_companion == null || _companion.Identity == null) return Fail("money_not_paired");
			if (_companion.Grant == null) return Fail("staff_session_required");
			// The epoch comes from the last refresh. It is 1 until a snapshot has been read, or
			// when the snapshot carries no authorityEpoch.
			var epoch = View.AuthorityEpoch;
			var cmd = _companion.Prepare(kind, entityId, payload, epoch);
			if (cmd == null) return Fail("staff_session_required");
			Set(v => v with { Busy = true, Error = null, Notice = null });

			// Exactly one POST.
			StationOutgoing flight = await _companion.SendAsync(cmd, ct).ConfigureAwait(false);
			// A "pending" flight was sent but got no answer. It becomes its own failure code and
			// is never resent; only the read-back below shows what landed.
			StationStep step = flight.State switch
			{
				"committed" => StationStep.Done,
				"pending" => StationStep.Fail("money_sent_no_answer"),
				var s => StationStep.Fail(flight.Code ?? s)
			};

			// The fact to show is the result in the ledger, read by name.
			if (readBack != null)
			{
				// The intent is read back even when the POST failed, so the shown state is the
				// ledger's, not the reply's.
				var (_, landed) = await ReadAsync(readBack, ct).ConfigureAwait(false);
				if (landed != null) Remember(landed);
				// A reconcile refused as intent_state while the intent is still open without
				// needing the cashier waits for the journal.
				if (kind == "intent.reconcile" && step.Code == "intent_state"
					&& landed is { OutcomeUnknown: true, NeedsCashier: false })
					step = StationStep.Fail("money_awaiting_journal");
			}
			// Otherwise the intent is found through the operation's acknowledgment.
			else if (flight.State != "pending")
				await IntentOfOpAsync(flight.OpId, ct).ConfigureAwait(false);

			Set(v => v with
			{
				Busy = false,
				// Key the bar on the action it is a reply to.
				Error = step.Ok ? null : step.Code,
				Notice = step.Ok ? kind : null
			});
			return step;
		}

		/// <summary>
		/// Read the intent named in an operation's acknowledgment (its result or current state)
		/// and remember it.
		/// </summary>
		public async Task<StationIntentView?> IntentOfOpAsync(string opId, CancellationToken ct = default)
		{
			var (_, outcome) = await _api.OutcomeAsync(opId, ct).ConfigureAwait(false);
			var ack = outcome?.Ack;
			var name = ack?["result"] is JsonObject res ? PosStationApi.Str(res, "intentId")
				: ack?["current"] is JsonObject cur ? PosStationApi.Str(cur, "intentId") : null;
			if (name is null) return null;
			var (_, intent) = await ReadAsync(name, ct).ConfigureAwait(false);
			// The identity update re-raises Changed so the newly remembered intent appears.
			if (intent is not null) { Remember(intent); Set(v => v); }
			return intent;
		}

		public void ShowError(string code) => Set(v => v with { Error = code, Notice = null });
		private StationStep Fail(string code)
		{
			Set(v => v with { Busy = false, Error = code });
			return StationStep.Fail(code);
		}
	}
}
