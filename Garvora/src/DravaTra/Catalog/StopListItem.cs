namespace DravaTra.Catalog;

/// <summary>Позиция стоп-листа на бумаге: название и категория меню (null — без категории).</summary>
public sealed record StopListItem(string Name, string? Parent);
