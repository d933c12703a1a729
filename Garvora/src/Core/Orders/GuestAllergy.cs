namespace Garvora.Core.Orders;

/// <summary>A guest's allergy alert on the order: allergen codes (see <see cref="GuestAllergies.Codes"/>) and a short note.</summary>
public sealed record GuestAllergy(IReadOnlyList<string> Codes, string? Note);
