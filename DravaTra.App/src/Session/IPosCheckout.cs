/*
 * Declares two session seams: a bridge installer that reports progress and accepts cancellation,
 * and checkout operations that pay, hand over paid orders and hold the customer screen.
 */
using DravaTra.Bridge;
using DravaTra.Display;

namespace DravaTra.App.Session;

public interface IBridgeInstaller {
	/// <summary>
	/// The progress callback is nullable, so it may be omitted.
	/// </summary>
	Task<BridgeInstallerResult> InstallAsync(BridgeInstallRequest req,
		Action<BridgeInstallState>? report,
		CancellationToken ct);

	/// <summary>Is in-app installation possible.</summary>
	bool CanInstallInApp {
		get;
	}

	bool PreferExternal {
		get;
		set;
	}
}

public interface IPosCheckout {
	void Checkout();

	void CheckoutWith(string? method);

	void HandOverAfterPay(string orderId, string domainFolder);

	bool IsPaying {
		get;
	}

	void HoldCustomerScreen(CustomerScreenInput? input);

	void ReleaseCustomerScreen();
}
