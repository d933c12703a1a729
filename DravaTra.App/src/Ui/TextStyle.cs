namespace DravaTra.App.Ui;

/// <summary>A text role of the POS look, as <see cref="Ux"/> draws it.</summary>
public enum TextStyle
{
    /// <summary>Secondary body text (<c>Garvora.Text.Muted</c>).</summary>
    Muted,
}
