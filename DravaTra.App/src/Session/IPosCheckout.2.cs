/*
 * Checkout operations a screen can call, plus a flag showing whether payment is in progress.
 */
namespace DravaTra.App.Session;

public interface IPosCheckout
{
    void Checkout();

    void CheckoutWith(string method);

    void HandOverAfterPay(string orderId, string domainFolder);

    bool IsPaying { get; }
}
