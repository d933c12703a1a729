namespace DravaTra.App.Session;

/// <summary>
/// The confirmation shown after a gift card is sold: its code, the last four
/// characters, its value and whether it was e‑mailed.
/// </summary>
public sealed record IssuedGiftCardView(
    string Code,
    string Last4,
    double Amount,
    bool Emailed);

/// <summary>
/// State of the cash‑register gift‑card sale panel: an in‑flight flag, any
/// error, and the issued‑card confirmation once a sale completes.
/// </summary>
public sealed record GiftCardSaleUi(
    string                LocationId,
    string                Currency,
    bool                  Busy = false,
    string?               Error = null,
    IssuedGiftCardView?   Issued = null);
