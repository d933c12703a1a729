/*
 * Reads the order-ready queue board stored for a location from cloud storage, under a key built
 * from the current owner and the location, and parses it with PosOrderReady.BoardOf.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Garvora.Core.Support;
using Garvora.UI.Buttons;
using DravaTra.Host;
using DravaTra.Service.OrderReady;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // The order-ready queue board stored for a location: no owner or a failed read → null,
    // a missing record → a board with both switches off.
    private async Task<PosQueueBoard?> LoadQueueBoardAsync(string locationId)
    {
        try
        {
            string ownerId = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            if (string.IsNullOrEmpty(ownerId))
            {
                // Without an owner there is no storage key to read.
                return null;
            }
            string text = await Session.Storage.DownloadTextAsync(Session.Auth.Sessions.Brand.DataBucket, TakingLocationSettings.KeyOf(ownerId, locationId), Session.Life);
            return PosOrderReady.BoardOf(text);
        }
        catch (GarvoraCoreException ex) when (ex.Kind == CoreErrorKind.NotFound)
        {
            // A missing record means nothing was stored yet, so both switches read as off.
            return new PosQueueBoard(false, false);
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex is IOException || ex is HttpRequestException || ex is GarvoraCoreException || ex is InvalidOperationException)
        {
            // Cancellation, I/O, HTTP, other core and invalid-operation errors all give null, so
            // callers can tell an unreadable board from an empty one.
            return null;
        }
    }
}
