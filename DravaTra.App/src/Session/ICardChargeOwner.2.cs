/*
 * Callbacks for a card charge: an asynchronous approval hook that returns a bool, and a
 * cancellation notice.
 */
using DravaTra.Card;
using System.Threading.Tasks;

namespace DravaTra.App.Session;

public interface ICardChargeOwner
{
    Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip);

    void Cancelled();
}
