using System.Linq;
using DravaTra.Money.TaxFree;

namespace DravaTra.App.Session;

/// <summary>Состояние экрана tax-free на кассе: точка, страна, валюта, настройки,
/// список чеков и выбранный чек, надписи занятости и ошибки.</summary>
public sealed record TaxFreeUi(
    string LocationId, string Country, string Currency, bool CanConfigure,
    TaxFreeSettings Settings,
    string Tab = "issue",
    bool ListLoading = true,
    IReadOnlyList<TaxFreeReceipt>? Receipts = null,
    string? ReceiptId = null,        // выбранный в списке
    bool PickError = false,
    string? Busy = null,
    string? Error = null,
    bool SavingSettings = false,
    int Version = 0)
{
    /// <summary>
    /// This is null when nothing is selected, the list is not loaded, or the selected id is no
    /// longer in the list.
    /// </summary>
    public TaxFreeReceipt? Receipt => ReceiptId is null ? null
        : Receipts?.FirstOrDefault(r => r.Id == ReceiptId);
}
