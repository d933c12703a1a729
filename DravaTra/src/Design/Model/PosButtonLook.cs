namespace DravaTra.Design.Model;

/// <summary>The look a design gives one button: its size code (<c>icon</c>, <c>sm</c>, <c>md</c>, <c>lg</c>), icon and label; a null part keeps today's.</summary>
public sealed record PosButtonLook(string? Size, string? Icon, string? Label);
