using DravaTra.App.Session;

namespace DravaTra.App.Companions
{
	/// <summary>
	/// Снимок того, что показывает окно. <see cref="QrText"/> приходит
	/// в снимке, а не читается из текущей пары станции.
	/// </summary>
	public sealed record PhoneHandoffView
	{
		public HandoffPhase Phase { get; init; }

		public StationMode Mode { get; init; }

		/// <summary>
		/// Чьему App выдаём код: <c>"pos"</c> / <c>"cafe"</c> / <c>"hotel"</c>.
		/// По умолчанию <c>"pos"</c>.
		/// </summary>
		public string App { get; init; } = "pos";

		/// <summary>Текст QR пары; пока пары нет — null.</summary>
		public string? QrText { get; init; }

		public bool QrHttps { get; init; }

		public long QrExpiresAt { get; init; }

		public string? PairId { get; init; }

		/// <summary>POS-локация этой станции.</summary>
		public string? StationLocationId { get; init; }

		public HandoffPair? Pair { get; init; }

		public HandoffPlan? Plan { get; init; }

		public HandoffDone? Done { get; init; }

		/// <summary>Текст ошибки.</summary>
		public string? Error { get; init; }

		public bool Busy { get; init; }

		/// <summary>Текущее время — для таймера окна.</summary>
		public long Now { get; init; }

		/// <summary>
		/// Uses the same unit as QrExpiresAt and Now. With QrExpiresAt 1000 and Now 970 the result
		/// is 30, and with Now 1040 it clamps to 0. With no QR it is always 0.
		/// </summary>
		public long SecondsLeft => QrText == null ? 0L : Math.Max(0L, QrExpiresAt - Now);

		/// <summary>
		/// Код для показа администратору: из готовой передачи, а иначе — из
		/// плана с <see cref="HandoffAction.ShowAdminQr"/> в фазе Ready.
		/// </summary>
		public string? AdminCode
		{
			get
			{
				// A code from a finished handoff wins over the plan, whatever the phase.
				if (Done?.AdminCode != null)
				{
					return Done.AdminCode;
				}
				// The code is read from the pair, not the plan, and is shown only in phase Ready.
				return Phase == HandoffPhase.Ready && Plan?.Decision.Action == HandoffAction.ShowAdminQr
					? Pair?.DeviceLogin?.UserCode
					: null;
			}
		}
	}
}
