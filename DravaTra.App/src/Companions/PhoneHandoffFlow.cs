using System.Net.Http;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using DravaTra.App.Session;

namespace DravaTra.App.Companions
{
	/// <summary>
	/// Phone-handoff за пультом — оркестрация потоков. Ни окна, ни прямых
	/// HTTP-клиентов: всё через <see cref="PosStationApi"/> и узкие ports.
	/// </summary>
	public sealed class PhoneHandoffFlow
	{
		private const string NetworkError = "network_error";

		private readonly PosStationApi station;
		private readonly IPhoneLoginApprover cloud;
		private readonly Func<bool> online;
		private readonly Func<string, IDictionary<string, Object?>, byte[]?> staffSign;
		private readonly ICoreLog? log;

		public PhoneHandoffFlow(PosStationApi station, IPhoneLoginApprover cloud,
			Func<bool> online, Func<string, IDictionary<string, Object?>, byte[]?> staffSign,
			ICoreLog? log = null)
		{
			this.station = station;
			this.cloud = cloud;
			this.online = online;
			this.staffSign = staffSign;
			this.log = log;
		}

		/// <summary>
		/// Спросить облако про входившего (только онлайн) и решить, что делать
		/// с парой. <paramref name="d2"/> идёт в <see cref="PhoneHandoffRules"/>
		/// без изменений.
		/// </summary>
		public async System.Threading.Tasks.Task<HandoffPlan> PlanAsync(HandoffPair pair,
			string? stationLocationId, HandoffD2 d2 = HandoffD2.Device, CancellationToken ct = default)
		{
			// A login whose UserCode is null or empty counts as no login at all, so nothing is
			// looked up and the rules see a plain pair.
			PairDeviceLogin? login = pair.DeviceLogin is { UserCode.Length: > 0 } ? pair.DeviceLogin : null;
			HandoffSession session = online() ? HandoffSession.Human : HandoffSession.Offline;
			HandoffCard? card = null;
			string? lookupError = null;
			if (login != null && session == HandoffSession.Human)
			{
				try
				{
					card = await cloud.LookupAsync(login.UserCode, ct).ConfigureAwait(false);
				}
				catch (PhoneLoginException ex)
				{
					// Only network_error falls back to the offline route. Any other code reaches
					// the rules as lookupError while the session stays Human.
					if (ex.Code == NetworkError)
					{
						// Упал посреди запроса — маршрут как в «офлайн».
						session = HandoffSession.Offline;
					}
					else
					{
						lookupError = ex.Code;
					}
				}
			}
			HandoffDecision decision = PhoneHandoffRules.Decide(session, d2, pair.Name,
				stationLocationId, login, card, lookupError);
			log?.Info("handoff", $"план пары {pair.PairId}: {decision.Action} {decision.Outcome ?? "—"} {decision.Reason ?? ""}".TrimEnd());
			return new HandoffPlan(decision, session, card);
		}

		/// <summary>
		/// Выполнить план: при необходимости одобрить вход в облаке и
		/// подтвердить пару.
		/// </summary>
		/// <param name="workspaceId">
		/// Workspace телефона. Идёт только в ApproveDevice и только для pos.
		/// </param>
		public async System.Threading.Tasks.Task<HandoffDone> RunAsync(HandoffPair pair,
			HandoffPlan plan, string? stationLocationId, HandoffChoice? choice = null,
			string? workspaceId = null, CancellationToken ct = default)
		{
			string? code = pair.DeviceLogin?.UserCode is { Length: > 0 } userCode ? userCode : null;
			HandoffAction action = plan.Decision.Action;
			string? outcome = plan.Decision.Outcome;
			string? reason = plan.Decision.Reason;

			if (action == HandoffAction.AskCashier)
			{
				// A null choice, or any value other than Device or Self, ends as a pair
				// confirmation without approval.
				action = choice switch
				{
					HandoffChoice.Device => HandoffAction.ApproveDevice,
					HandoffChoice.Self => HandoffAction.ApproveSelf,
					_ => HandoffAction.ConfirmPairOnly, // окно закрыли — как «не сейчас»
				};
				if (action == HandoffAction.ConfirmPairOnly)
				{
					// Without a login code, no outcome is recorded and the confirm carries no
					// deviceLogin marker.
					outcome = code == null ? null : "skipped";
					reason = code == null ? null : "cashier_declined";
				}
			}

			// Approval needs both a code and an approve action. A failure still falls through to
			// confirming the pair.
			if (code != null && action is HandoffAction.ApproveDevice or HandoffAction.ApproveSelf)
			{
				bool asDevice = action == HandoffAction.ApproveDevice;
				try
				{
					// The location goes only with device approval, and the workspace only with
					// device approval for a pos App.
					await cloud.ApproveAsync(code, asDevice ? "device" : "self",
						asDevice ? stationLocationId : null,
						// Workspace передаётся только для pos.
						asDevice && pair.App == "pos" ? workspaceId : null,
						ct).ConfigureAwait(false);
					outcome = asDevice ? "approved_device" : "approved_self";
					reason = null;
				}
				catch (PhoneLoginException ex)
				{
					// Одобрение не прошло — пара всё равно подтверждается.
					outcome = "failed";
					reason = "approve_" + ex.Code;
				}
			}

			(StationReply reply, bool recorded) =
				await ConfirmAsync(pair, code == null || outcome == null ? null : (outcome, reason), ct).ConfigureAwait(false);

			// Код отдаём дальше, только если доступ так и не передан.
			bool handed = outcome is "approved_device" or "approved_self";
			// The code is returned for the admin only while access was not handed over, including
			// after a failed or skipped approval.
			HandoffDone done = new(reply, code == null ? null : outcome,
				reason, recorded, code != null && !handed ? code : null);
			log?.Info("handoff", $"пара {pair.PairId}: {done}");
			return done;
		}

		/// <summary>
		/// Подтвердить пару: сначала с расширением <c>deviceLogin</c>, а если
		/// сервер отвечает <c>invalid_command</c> — ровно ОДИН повтор без него:
		/// пара состоится, передачи не будет.
		/// </summary>
		public async System.Threading.Tasks.Task<(StationReply Reply, bool Recorded)> ConfirmAsync(
			HandoffPair pair, (string Outcome, string? Reason)? login, CancellationToken ct = default)
		{
			if (login != null)
			{
				Dictionary<string, object?> marker = new(StringComparer.Ordinal) { ["outcome"] = login.Value.Outcome };
				if (!string.IsNullOrEmpty(login.Value.Reason))
				{
					marker["reason"] = login.Value.Reason;
				}
				StationReply first = await ConfirmOnceAsync(pair, marker, ct).ConfigureAwait(false);
				// Only invalid_command earns the single retry without the marker. Any other reply,
				// failures included, is returned as is.
				if (first.Code != "invalid_command")
				{
					return (first, first.Ok);
				}
			}
			// This is also the only path when there is no login marker. Its second value is then
			// always false.
			return (await ConfirmOnceAsync(pair, null, ct).ConfigureAwait(false), false);
		}

		private Task<StationReply> ConfirmOnceAsync(HandoffPair pair,
			Dictionary<string, object?>? deviceLogin, CancellationToken ct)
		{
			// pairId is signed with the other fields but left out of the body, because the URL
			// path carries it.
			Dictionary<string, object?> fields = new(StringComparer.Ordinal) { ["pairId"] = pair.PairId };
			if (!string.IsNullOrEmpty(pair.ConfirmCode))
			{
				fields["code"] = pair.ConfirmCode;
			}
			if (!string.IsNullOrEmpty(pair.Name))
			{
				fields["name"] = pair.Name;
			}
			if (deviceLogin != null)
			{
				fields["deviceLogin"] = deviceLogin;
			}
			// Подпись pair.confirm сессией сотрудника, если она есть.
			byte[]? signature = staffSign("pair.confirm", fields);
			// A signed confirm skips the App check below.
			if (signature != null)
			{
				return station.ConfirmSignedAsync(pair.PairId, signature, ct);
			}
			// Без подписи пару не-pos App не подтвердить.
			if (pair.App is { Length: > 0 } and not "pos")
			{
				// This rejection is built locally and no request is sent. A null or empty App
				// passes as pos.
				return Task.FromResult(new StationReply(403, "rejected", "staff_session_required", null, null));
			}
			JsonObject wire = new();
			foreach ((string name, Object? value) in fields)
			{
				if (name != "pairId")
				{
					// Only string values survive serialization. Any other value, including inside
					// the nested marker, is written as JSON null.
					wire[name] = value is Dictionary<string, object?> inner
						? new JsonObject(inner.Select(x => KeyValuePair.Create(x.Key, (JsonNode?)JsonValue.Create(x.Value as string))))
						: JsonValue.Create(value as string);
				}
			}
			return station.SendAsync(HttpMethod.Post,
				$"/station/v1/pair/{Uri.EscapeDataString(pair.PairId)}/confirm", wire.ToJsonString(), ct: ct);
		}
	}
}
