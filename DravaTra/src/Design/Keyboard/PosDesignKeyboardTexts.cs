namespace DravaTra.Design.Keyboard;

/// <summary>The words of the design keyboard: its title and the names of its special keys.</summary>
public sealed record PosDesignKeyboardTexts(string Title, string Hide, string Shift, string Backspace, string Space, string Done, string NextLayout)
{
    public static PosDesignKeyboardTexts En { get; } = new("Keyboard", "Hide keyboard", "Shift", "Backspace", "Space", "Done", "Next layout");

    /// <summary>The texts from a string table (<c>DesignModeKb…</c> keys); a key the table lacks keeps the English word.</summary>
    public static PosDesignKeyboardTexts For(Func<string, string?> lookup)
    {
        string T(string key, string english)
        {
            try { return lookup("DesignModeKb" + key) is { Length: > 0 } s ? s : english; }
            catch (KeyNotFoundException) { return english; }
        }
        return new(T("Title", En.Title), T("Hide", En.Hide), T("Shift", En.Shift), T("Backspace", En.Backspace), T("Space", En.Space),
            T("Done", En.Done), T("NextLayout", En.NextLayout));
    }
}
