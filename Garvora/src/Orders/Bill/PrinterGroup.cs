namespace Garvora.Orders.Bill;

/// <summary>A named group of the location's printers (bar, hall, terrace) the picker offers as one section.</summary>
public sealed record PrinterGroup(string Id, string Name, IReadOnlyList<PrinterTarget> Printers);
