using Garvora.Orders.Hall;

namespace DravaTra.App.Session;

/// Состояние диалога привязки: ввод запроса, выбор кандидата, подтверждение.
/// <see cref="Code"/> выставляется только через <c>TryOpen</c> — условие открытия
/// проверяется в одном месте.
public sealed record BarcodeBindUiState(
    string? Code = null,
    BarcodeBindStep Step = BarcodeBindStep.Pick,
    string Query = "",
    IReadOnlyList<CdnMenuItem>? Candidates = null,
    CdnMenuItem? Item = null,
    string? Ticket = null,
    string? ByName = null,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>
    /// The dialog counts as open exactly while a code is held; every action checks this before
    /// touching state.
    /// </summary>
    public bool Open => Code != null;
}
