using System.Globalization;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>The captions of an unfinished adjust in the receipts journal.</summary>
public static class PaymentAdjustDebtView
{
    /// <summary>"Documents printed: 1 of 2".</summary>
    public static string DocsText(PaymentAdjustDebt d, PosPaymentAdjustTexts t) =>
        MoneyTexts.Fill(t.DebtDocs, ("done", d.DocsDone.Count.ToString(CultureInfo.InvariantCulture)),
            ("total", (d.Pair?.Docs.Count ?? 0).ToString(CultureInfo.InvariantCulture)));

    /// <summary>Where it stopped, with the last error when there is one.</summary>
    public static string StateText(PaymentAdjustDebt d, PosPaymentAdjustTexts t)
    {
        var state = d.Stage switch
        {
            PaymentAdjustStage.CorrectionDone => t.RuFirstDone,
            PaymentAdjustStage.CorrectionIndefinite or PaymentAdjustStage.ReceiptIndefinite => t.RuUnconfirmed,
            PaymentAdjustStage.Compensated => t.NotApplied,
            PaymentAdjustStage.Done => t.RuDone,
            _ => t.DebtPending,
        };
        return string.IsNullOrWhiteSpace(d.Error) ? state : state + " · " + d.Error;
    }
}
