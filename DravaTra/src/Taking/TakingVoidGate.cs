using DravaTra.Host;
using DravaTra.Money;
using Garvora.Device;

namespace DravaTra.Taking;

/// <summary>
/// The gate every void of sent lines passes: it shows the void sheet (<see cref="Ask"/>) when the policy asks for a
/// reason or a waste/return choice, then asks a manager when the policy needs approval. A cancelled sheet or a
/// refused approval stops the void (null).
/// </summary>
public sealed class TakingVoidGate(Func<string, Task<ReceiptApproval?>> approve)
{
    private TaskCompletionSource<VoidAnswer?>? _pending;

    /// <summary>The void the sheet asks about; null while none waits.</summary>
    public StateCell<VoidAsk?> Ask { get; } = new(null);

    /// <summary>The gate the order controller calls before voiding.</summary>
    public async Task<VoidVerdict?> GateAsync(VoidAsk ask)
    {
        VoidAnswer? answer = new(null, null);
        if (ask.Policy.RequireReason || ask.Policy.WasteChoice)
        {
            var tcs = new TaskCompletionSource<VoidAnswer?>(TaskCreationOptions.RunContinuationsAsynchronously);
            Interlocked.Exchange(ref _pending, tcs)?.TrySetResult(null);
            Ask.Value = ask;
            answer = await tcs.Task;
            if (answer is null) return null;
        }
        ReceiptApproval? approval = null;
        if (ask.Policy.NeedsApproval)
        {
            var detail = "🚫 " + string.Join(", ", ask.Names) + (answer.Reason is { Length: > 0 } r ? " · " + r : "");
            approval = await approve(detail);
            if (approval is null) return null;
        }
        return new VoidVerdict(answer.Reason, answer.Disposition, approval);
    }

    /// <summary>The sheet's answer (null: cancelled); the sheet closes.</summary>
    public void Answer(VoidAnswer? answer)
    {
        var pending = Interlocked.Exchange(ref _pending, null);
        Ask.Value = null;
        pending?.TrySetResult(answer);
    }

    /// <summary>Confirm is open once a required reason is typed.</summary>
    public static bool CanConfirm(VoidPolicy policy, string? reason) => !policy.RequireReason || !string.IsNullOrWhiteSpace(reason);

    /// <summary>The answer from the sheet's fields: the trimmed reason where one is asked, the choice where offered.</summary>
    public static VoidAnswer Compose(VoidPolicy policy, string? reason, VoidDisposition disposition) =>
        new(policy.RequireReason && !string.IsNullOrWhiteSpace(reason) ? reason.Trim() : null, policy.WasteChoice ? disposition : null);

    /// <summary>The reason chips: the location's own reasons in the language, else the built-in ones.</summary>
    public static IReadOnlyList<string> ReasonChips(IReadOnlyList<TakingReason> reasons, string? locale, IReadOnlyList<string> fallback)
    {
        var own = reasons.Select(r => r.NameIn(locale)).Where(n => n.Length > 0).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
        return own.Count > 0 ? own : fallback;
    }
}
