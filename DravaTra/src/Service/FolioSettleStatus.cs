namespace DravaTra.Service;

/// <summary>How settling a folio ended: settled, more due than the card hold covers, the hold capture refused, or the receipt not made.</summary>
public enum FolioSettleStatus { Settled, Exceeds, CaptureRefused, ReceiptFailed }
