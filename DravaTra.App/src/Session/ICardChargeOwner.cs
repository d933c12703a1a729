/*
 * Receives a card charge's outcome: async approval with payment details, or cancellation.
 */
using DravaTra.Card;

namespace DravaTra.App.Session;

public interface ICardChargeOwner {
	Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip);

	void Cancelled();
}
