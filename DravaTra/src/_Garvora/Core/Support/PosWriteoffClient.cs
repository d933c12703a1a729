using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;

namespace Garvora.Core.Support;

/// <summary>
/// Отправка списания на сервер (<c>POST {ApiBase}/pos/writeoffs</c>). Принято — <see cref="PosWriteoffOutcome.Queued"/>;
/// 401/403 — нет права; прочий отказ сервера — <see cref="PosWriteoffOutcome.Failed"/> с его кодом или текстом.
/// Сбой сети уходит исключением.
/// </summary>
public sealed class PosWriteoffClient(MoneyPost post)
{
    public const string Path = "/pos/writeoffs";

    public async Task<PosWriteoffOutcome> SubmitAsync(JsonNode body, CancellationToken ct)
    {
        try
        {
            await post.PostAsync(Path, body, ct).ConfigureAwait(false);
            return new PosWriteoffOutcome.Queued();
        }
        catch (StaffApiException e) when (e.Status is 401 or 403)
        {
            return new PosWriteoffOutcome.Forbidden();
        }
        catch (StaffApiException e)
        {
            return new PosWriteoffOutcome.Failed(e.ErrorCode ?? e.Message);
        }
    }
}
