using System.Windows.Controls;
using System.Windows.Input;
using Garvora.UI.Input;

namespace DravaTra.App.Ui;

/// <summary>The keyboard kind a text field asks for, read back from the input scope <c>TouchKeyboard.SetScope</c> gave it.</summary>
public static class TextBoxKind
{
    extension(TextBox box)
    {
        /// <summary>The field's <see cref="TextEntryKind"/>; <see cref="TextEntryKind.Default"/> when it has no scope.</summary>
        public TextEntryKind Kind => box.InputScope?.Names.OfType<InputScopeName>().FirstOrDefault()?.NameValue switch
        {
            InputScopeNameValue.Number => TextEntryKind.Numeric,
            InputScopeNameValue.TelephoneNumber => TextEntryKind.Phone,
            InputScopeNameValue.EmailSmtpAddress => TextEntryKind.Email,
            InputScopeNameValue.Digits => TextEntryKind.PosCode,
            _ => TextEntryKind.Default,
        };
    }
}
