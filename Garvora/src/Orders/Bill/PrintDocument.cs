namespace Garvora.Orders.Bill;

/// <summary>
/// A document ready for a receipt printer: its lines top to bottom and, when the document sets
/// one, the width in characters (null leaves the printer's own).
/// </summary>
public sealed record PrintDocument(IReadOnlyList<PrintLine> Lines, int? Width = null);
