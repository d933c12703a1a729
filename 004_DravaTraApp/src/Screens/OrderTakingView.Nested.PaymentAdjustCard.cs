using DravaTra.Money.PaymentAdjust;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The payment-adjust card's steps under the names its chip and input handlers call.</summary>
    private sealed partial class aky
    {
        private OrderTakingView lxb => owner;

        /// <summary>What the picked source method still holds; it prefills the amount.</summary>
        private double lxe() => Left();

        private AdjustGiven lxf() => Given();

        private AdjustInput lxg(AdjustApprover? approver) => Input(approver);

        private bool lxh() => IsUnmarkedCashToCard();

        private void lxi() => Refresh();
    }
}
