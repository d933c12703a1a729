using DravaTra.Service.FeatureCommands;

namespace DravaTra.App.Session;

public sealed partial class PosGiftCardLoadModel
{
    /// <summary>
    /// The answer to a gift card check: the balance; a refusal with the server's reason; a card sold on
    /// this check, with its balance and last four digits; or a failure with its code.
    /// </summary>
    public abstract record Outcome
    {
        private Outcome() { }

        /// <summary>The card and its balance.</summary>
        public sealed record Ok(PosFeatureCommands.BalanceOutcome.Ok Result) : Outcome;

        /// <summary>The server refused; <see cref="Reason"/> is its reason code.</summary>
        public sealed record Refused(string? Reason) : Outcome;

        /// <summary>The card was sold; its balance in minor units and its last four digits.</summary>
        public sealed record Sold(long BalanceMinor, string? CardLastFour) : Outcome;

        /// <summary>The check did not complete; <see cref="Failure"/> is its code (offline, no session, …).</summary>
        public sealed record Failed(string? Failure) : Outcome;
    }
}
