/*
 * Constant message codes for station money commands, covering a missing pairing, a send without
 * answer, evidence problems, journal waits, intent state and invalid commands.
 */
namespace DravaTra.App.Companions;

/// <summary>Message codes of the station money commands.</summary>
public static class StationMoneyCodes {
	public const string NotPaired = "money_not_paired";
	public const string SentNoAnswer = "money_sent_no_answer";
	/// <summary>
	/// Evidence gets two codes: one for missing, one for too long.
	/// </summary>
	public const string EvidenceRequired = "money_evidence_required";
	public const string EvidenceTooLong = "money_evidence_too_long";
	public const string AwaitingJournal = "money_awaiting_journal";
	public const string IntentState = "intent_state";
	public const string InvalidCommand = "invalid_command";
}
