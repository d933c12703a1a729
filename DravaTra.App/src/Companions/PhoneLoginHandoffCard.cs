namespace DravaTra.App.Companions;

/// <summary>
/// Question mode of the phone-login handoff card (design
/// `designs/CASHIER-LOGIN-HANDOFF-ANALYSIS.md`): who follows this shift,
/// what the cashier's phone necessarily sees (their own screen may show a
/// bare code until this table is approved), and the sustainment framing
/// ("follow" — never a one-time ceremony; recovery = revoke stale heartbeat).
/// Pure data (no WPF):
/// Совмещаемо — one-time adoption ritual; Раздельно — unmistakable per-shift
/// generation step, and desktop-without-phone opens always this session only.
/// </summary>
public enum HandoffD2 {
	Device,
	Self,
	Ask,
}

/// <summary>
/// Tri-state handoff decision (design LOGIN-HANDOFF-IMPERFECTION-ANALYSIS §4).
/// <see cref="Self"/> states intent only: the server arbitrates the 0.55 gate
/// and answers <c>human_confirm_required</c> when it yields — the station
/// never silently downgrades to a device session (§2).
/// </summary>
public enum HandoffChoice {
	Device,
	Self,
	None,
}

/// <summary>Display shape of an approval HandoffCard: live work (spinner, no actions), a terminal failure, or the approve decision.</summary>
public enum HandoffPhase {
	Issuing,
	Showing,
	Checking,
	Ready,
	Working,
	Done,
	Declined,
	/// <summary>Transient live-path failure: server rejected, snapshot lacks the server, transport failed. One bounded retry then terminal — never a loop (design §7.1).</summary>
	Failed,
	/// <summary>Offline/unsupported: device-session auth unavailable AND self-only unsupported. Attended sheet keeps its signed-challenge fallback; sheet-less = discoverable device approve QR (design §5).</summary>
	Unavailable,
}

/// <summary>The self-only cashier session decision: an explicit pair (phone-follow) answer, this device only for now, or still open, forcing the ask.</summary>
public enum HandoffSession {
	Human,
	Device,
	Code,
	Offline,
}

/// <summary>
/// One closed action menu (design `designs/CASHIER-LOGIN-HANDOFF-ANALYSIS.md` D6):
/// confirm the phone, approve this device, ask the cashier, show the admin QR,
/// or — the clarification — pair-only, where the chosen continuation is the
/// cashier's own follow Approve and the station waits (safeguarded both-only POS
/// Adopt). A role whose choices exclude an option does not receive it; <see cref="SidePickerModel"/>
/// builds these per (role, outcome) menus.
/// </summary>
public enum HandoffAction {
	ApproveDevice,
	ApproveSelf,
	AskCashier,
	ShowAdminQr,
	ConfirmPairOnly,
}

/// <summary>
/// Verifier seam for the offline handoff (design `CASHIER-LOGIN-HANDOFF-ANALYSIS.md`
/// §6): look up a device-pair user_code, then approve it as self or device. The
/// transport speaks the same loopback leg the phone's camera completes — both
/// callers must use one grant readiness contract. Codes interoperate via
/// <see cref="Garvora.Auth.Session.DeviceLinkCode"/>.
/// </summary>
public interface IPhoneLoginApprover {
	/// <summary>Resolves the link and derives the short code; null on any failure (expired, unreachable, bad response).</summary>
	Task<HandoffCard?> LookupAsync(string userCode, CancellationToken ct = default);
	/// <summary>Posts the approval (decision answered; callers wait for Ready, possibly refusing with grant_failed). The device form requires the current server-owned location anchor; its invalid/stale refusals matter only for that device anchor.</summary>
	Task ApproveAsync(string userCode, string @as, string locationId, string workspaceId, CancellationToken ct = default);
}
