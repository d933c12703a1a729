/*
 * Wraps another command sink. Commands aimed at an order that the hub reports as station-managed
 * are refused with the reason station_managed. All other commands pass to the inner sink
 * unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Core.Signal;

namespace DravaTra.App.Session
{
    /// <summary>
    /// Отклоняет команды по ордерам, которые ведёт спутник
    /// (<c>station_managed</c>); остальные передаёт дальше.
    /// </summary>
    public sealed class PosStationOrderGuard : ISignalCommandSink
    {
        private readonly ISignalCommandSink _inner;
        private readonly PosStationHub _hub;
        private readonly Action? _refused;

        public PosStationOrderGuard(ISignalCommandSink inner, PosStationHub hub, Action? refused = null)
        { _inner = inner; _hub = hub; _refused = refused; }

        public async Task<SignalResult> SubmitAsync(SignalCommand command, CancellationToken ct = default)
        {
            // Only order-targeted commands consult the hub. The command's location id is passed,
            // and the hub falls back to the companion's when it is null.
            if (command.Target is SignalTarget.Order o
                && await _hub.IsStationManagedAsync(o.OrderId, command.LocationId, ct).ConfigureAwait(false))
            {
                // Refused commands never reach the inner sink. The callback fires before the
                // failure is returned.
                _refused?.Invoke();
                return new SignalResult(false, "failed", null, "station_managed", null);
            }
            return await _inner.SubmitAsync(command, ct).ConfigureAwait(false);
        }
    }
}
