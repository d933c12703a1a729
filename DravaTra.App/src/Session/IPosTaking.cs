/*
 * Order-taking operations: start or open tickets and orders, hand an order over after payment,
 * begin an exchange from a refund receipt, and handle scanned codes asynchronously.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using DravaTra.Scan;
using System.Threading.Tasks;

namespace DravaTra.App.Session;

public interface IPosTaking
{
    void NewTicket();

    void StartOrderAt(TableCode table, string locationId);

    void OpenOrder(OrderSummary order);

    void HandOverAfterPay(OrderSummary order);

    void StartExchange(string refundReceiptId);

    Task<ScanFeedback> HandleScanAsync(string code);
}
