using DravaTra.Money.PaymentAdjust;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The payment-adjust card's steps under the names its chip and input handlers call.</summary>
    private sealed partial class PaymentAdjustCard
    {
        private OrderTakingView view => owner;

        /// <summary>What the picked source method still holds; it prefills the amount.</summary>
        private double SourceLeft() => Left();

        private AdjustGiven CurrentGiven() => Given();

        private AdjustInput CurrentInput(AdjustApprover? approver) => Input(approver);

        private bool UnmarkedCashToCard() => IsUnmarkedCashToCard();

        private void RefreshState() => Refresh();
    }
}
