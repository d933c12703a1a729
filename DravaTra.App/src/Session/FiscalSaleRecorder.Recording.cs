using System.Text.Json;
using System.Text.Json.Nodes;

using Garvora.Orders.Pay;

namespace DravaTra.App.Session;

/// <summary>
/// Decorates <see cref="IHardwareCommands"/> to remember the payload of a <see cref="FiscalCommand.Sale"/>.
/// The payload is remembered before it is sent. It is forgotten again unless the device answers
/// with an explicit <c>"ok": false</c> or with an <c>error</c> that <see cref="Garvora.Orders.Signals.PosFiscalChannel"/>
/// counts as failed. Failures propagate unchanged, and the sale's own response is never altered.
/// </summary>
public sealed partial class FiscalSaleRecorder
{
    private sealed class Recording : IHardwareCommands
    {
        private readonly FiscalSaleRecorder owner;
        private readonly IHardwareCommands inner;

        public Recording(FiscalSaleRecorder owner, IHardwareCommands inner)
        {
            this.owner = owner;
            this.inner = inner;
        }

        public async Task<JsonNode> SendAsync(string locationId, string command, JsonObject payload, TimeSpan timeout, CancellationToken ct = default)
        {
            bool isSale = command == FiscalCommand.Sale.Cloud;
            if (isSale)
            {
                // Remembered before sending, so the payload stays recorded if the send throws or
                // is cancelled, because Forget below is then never reached.
                owner.Remember(locationId, payload);
            }

            JsonNode response = await inner.SendAsync(locationId, command, payload, timeout, ct).ConfigureAwait(false);

            if (isSale)
            {
                // A JSON object whose "ok" is the boolean false, or whose "error" is a reason other
                // than "no register", counts as failure, as the fiscal channel reads it.
                bool reportedFailure = Garvora.Orders.Signals.PosFiscalChannel.RefusalOf(response as JsonObject) is not null;
                if (!reportedFailure)
                {
                    owner.Forget(payload);
                }
            }

            return response;
        }
    }
}
