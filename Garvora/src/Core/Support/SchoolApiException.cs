using Garvora.Orders.Data;

namespace Garvora.Core.Support;

/// <summary>Ошибка школьного раздела: код сервера или недоступность.</summary>
public sealed class SchoolApiException(string? code, bool unavailable, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public string? Code { get; } = code;

    /// <summary>Сервер недоступен (сеть, тайм-аут, 5xx).</summary>
    public bool Unavailable { get; } = unavailable;

    /// <summary>Приводит любую ошибку вызова к школьной: код ответа API, сеть и 5xx — недоступность.</summary>
    public static SchoolApiException From(Exception e) => e switch
    {
        SchoolApiException s => s,
        StaffApiException api => new(api.ErrorCode, api.Status >= 500, api.Message, api),
        HttpRequestException or TaskCanceledException or IOException => new(null, true, e.Message, e),
        _ => new(null, false, e.Message, e),
    };
}
