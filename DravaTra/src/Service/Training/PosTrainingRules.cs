using System.Globalization;

namespace DravaTra.Service.Training;

/// <summary>The rules of switching training mode and of the training sales summary.</summary>
public static class PosTrainingRules
{
    /// <summary>Training starts on a clean register: no payment running, no open order, no lines on the ticket.</summary>
    public static PosTrainingBlocker Blocker(bool paying, bool openOrder, bool hasLines) =>
        paying ? PosTrainingBlocker.Paying
        : openOrder ? PosTrainingBlocker.OpenOrder
        : hasLines ? PosTrainingBlocker.TicketLines
        : PosTrainingBlocker.OK;

    public static string BlockerText(PosTrainingTexts t, PosTrainingBlocker block) => block switch
    {
        PosTrainingBlocker.Paying => t.BusyPayment,
        PosTrainingBlocker.OpenOrder => t.BlockedOrder,
        PosTrainingBlocker.TicketLines => t.BlockedLines,
        _ => "",
    };

    /// <summary>The session's sales count and total.</summary>
    public static PosTrainingSummary Summary(PosTrainingState state) => new(state.Sales, Math.Round(state.Total, 2));

    /// <summary>Fills <c>{n}</c> with the sales count and <c>{sum}</c> with the formatted total.</summary>
    public static string FillSales(string template, PosTrainingSummary summary, Func<double, string> price) =>
        template.Replace("{n}", summary.Sales.ToString(CultureInfo.CurrentCulture), StringComparison.Ordinal)
            .Replace("{sum}", price(summary.Total), StringComparison.Ordinal);

    /// <summary>The audit detail of a switch-off: <c>off sales=N total=X</c>, invariant.</summary>
    public static string OffDetail(PosTrainingState state) =>
        string.Create(CultureInfo.InvariantCulture, $"off sales={state.Sales} total={Math.Round(state.Total, 2)}");
}

/// <summary>How many training sales a session took and their total.</summary>
public sealed record PosTrainingSummary(int Sales, double Total);
