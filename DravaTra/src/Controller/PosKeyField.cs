namespace DravaTra.Controller;

/// <summary>The kind of field that has the keyboard focus, which decides which shortcuts apply.</summary>
public enum PosKeyField
{
    None,
    SingleLine,
    MultiLine,

    /// <summary>The taking screen's name for <see cref="SingleLine"/>.</summary>
    Text = SingleLine,

    /// <summary>The taking screen's name for <see cref="MultiLine"/>.</summary>
    TextArea = MultiLine,
}
