namespace DravaTra.Design.Model;

/// <summary>A key of the function pad placed on its grid: row, column and how many columns it spans.</summary>
public sealed record PosPadCell(string Id, int Row, int Col, int Span);
