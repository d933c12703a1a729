using Garvora.Device;
using Garvora.UI.Input;

namespace DravaTra.Controller;

/// <summary>
/// The age check of the ticket as the screen sees it: the question open now (<see cref="Prompt"/>: the lines and the age
/// asked) and the notices it leaves. The screen attaches itself (<see cref="AttachHost"/>); without it no question is put.
/// </summary>
public sealed class PosAgeCheck
{
    private readonly Action _attach;

    internal PosAgeCheck(Action attach) => _attach = attach;

    /// <summary>The question open now; null when none.</summary>
    public StateCell<AgeCheckPrompt?> Prompt { get; } = new(null);

    /// <summary>A notice for the cashier (confirmed, refused).</summary>
    public event Action<string>? Noticed;

    /// <summary>The screen is there to ask: restricted lines put a question from now on.</summary>
    public void AttachHost() => _attach();

    internal void Notice(string text) => Noticed?.Invoke(text);
}
