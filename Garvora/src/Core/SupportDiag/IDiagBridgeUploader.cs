namespace Garvora.Core.SupportDiag;

/// <summary>Доставка части моста: мост сам выгружает свой журнал по выданной ссылке и билету.</summary>
public interface IDiagBridgeUploader
{
    /// <summary>Статус: «sent», «failed:код» или «unavailable:код».</summary>
    Task<string> UploadAsync(string requestId, string uploadUrl, string ticket, CancellationToken ct = default);
}
