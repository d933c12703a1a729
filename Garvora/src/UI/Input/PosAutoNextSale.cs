namespace Garvora.UI.Input;

/// <summary>What the pay screen knew about the sale while it was live: change due, takeaway, a guest QR order, and whether it was paid offline.</summary>
public sealed record PosAutoNextSale(double Change, bool Takeaway, bool Qr, bool Offline);
