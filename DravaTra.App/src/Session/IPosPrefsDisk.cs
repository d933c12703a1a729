/*
 * Declares the session's disk seam for reading text, flushed writes, moves and directory creation,
 * plus the order-taking seam for starting, opening, handing over, exchanging and scanning orders.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using DravaTra.Scan;

namespace DravaTra.App.Session;

/// <summary>Session boundary interface for disk read/write.</summary>
public interface IPosPrefsDisk {
	string ReadText(string path);

	void WriteFlushed(string path, string text);

	void Move(string from, string to);

	void EnsureDirectory(string dir);
}

public interface IPosTaking {
	/// <summary>Start a new order.</summary>
	void NewTicket();

	void StartOrderAt(TableCode table, string locationId);

	void OpenOrder(OrderSummary order);

	void HandOverAfterPay(OrderSummary order);

	void StartExchange(string refundReceiptId);

	/// <summary>
	/// Scanning is the only async member here; it returns feedback for the code.
	/// </summary>
	Task<ScanFeedback> HandleScanAsync(string code);
}
