namespace DravaTra.Design.Model;

/// <summary>A custom button a design defines: what it points at (<c>dish</c>, <c>category</c>, <c>quickSet</c>, <c>link</c> and the id there) and its own label and icon.</summary>
public sealed record PosCustomButton(string Kind, string Ref, string? Label, string? Icon);
