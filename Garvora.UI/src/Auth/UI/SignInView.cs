/*
 * Builds the sign-in screen in code from the flow's options: a product heading, an error line,
 * email and password fields with a Sign in button, browser and phone buttons, and a line for the
 * phone code, all inside a scroll viewer. Each button starts an async call on the flow. The flow's
 * Changed event is queued onto the view's dispatcher, and Render then redraws the error and the
 * pending code. While a code is pending, every button is disabled.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Auth.Screens;
using Garvora.UI.Localization;

namespace Garvora.Auth.UI;

/// <summary>
/// The shared sign-in screen over a <see cref="SignInFlow"/>: email and password, sign-in in the
/// browser (the browser returns to the app's scheme, which completes it), and sign-in by a code
/// approved on a phone. Shows the flow's error and the waiting code, and follows the flow's changes.
/// </summary>
public sealed class SignInView : UserControl
{
    private readonly SignInFlow _flow;
    private readonly TextBox _email = new() { MinWidth = 280 };
    private readonly PasswordBox _password = new() { MinWidth = 280 };
    private readonly TextBlock _error = new() { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    private readonly TextBlock _code = new() { FontSize = 28, HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed };
    private readonly List<Button> _buttons = [];
    private readonly Func<string, string> _errorText;

    public SignInView(SignInFlow flow, string product)
    {
        _flow = flow;
        // The flow's language wins over the app's current one. A case-insensitive prefix test
        // makes "ru-RU" pick the Russian texts, and any other language gets English.
        var ru = (flow.Language ?? GarvoraLanguage.Current).StartsWith("ru", StringComparison.OrdinalIgnoreCase);
        string T(string en, string rus) => ru ? rus : en;
        // Known flow error codes get their own sentence. Any other code keeps its raw value, so
        // "timeout" reads "Could not sign in (timeout).".
        _errorText = code => code switch
        {
            "invalid_credentials" => T("Wrong email or password.", "Неверная почта или пароль."),
            "network" => T("No connection to the cloud. Check the network and try again.", "Нет связи с облаком. Проверьте сеть и повторите."),
            "expired_token" => T("The code has expired. Start again.", "Код истёк. Начните заново."),
            "access_denied" => T("Sign-in was declined.", "Вход отклонён."),
            _ => T("Could not sign in", "Не удалось войти") + " (" + code + ").",
        };
        var panel = new StackPanel { Width = 320, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(new TextBlock { Text = product, FontSize = 28, Margin = new Thickness(0, 0, 0, 16) });
        _error.SetResourceReference(TextBlock.ForegroundProperty, "Pos.Brush.Danger");
        panel.Children.Add(_error);
        if (flow.Options.Password)
        {
            panel.Children.Add(Label(T("Email", "Эл. почта"), _email));
            panel.Children.Add(Label(T("Password", "Пароль"), _password));
            panel.Children.Add(Action(T("Sign in", "Войти"), () => _flow.SignInWithPasswordAsync(_email.Text, _password.Password), true));
            // Enter in the password box starts the same sign-in as the primary button, without
            // awaiting the returned task.
            _password.KeyDown += (_, e) => { if (e.Key == Key.Enter) _ = _flow.SignInWithPasswordAsync(_email.Text, _password.Password); };
        }
        if (flow.Options.Social) panel.Children.Add(Action(T("Sign in in the browser", "Войти через браузер"), OpenBrowser, false));
        if (flow.Options.DeviceCode) panel.Children.Add(Action(T("Sign in with a phone", "Войти с телефона"), () => _flow.SignInWithDeviceCodeAsync(), false));
        panel.Children.Add(_code);
        Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Changed may be raised off the UI thread, so Render is queued on the dispatcher instead
        // of being called directly.
        _flow.Changed += () => Dispatcher.BeginInvoke(Render);
        // Puts the focus where typing is still needed: the email box while it is empty, else the
        // password box.
        Loaded += (_, _) => (_email.Text.Length == 0 ? (Control)_email : _password).Focus();
        Render();

        Task OpenBrowser()
        {
            // UseShellExecute hands the URL to the system's default browser. The returned process
            // handle is disposed at once, and the sign-in completes through the app's scheme.
            try { using (Process.Start(new ProcessStartInfo(_flow.SocialStartUrl()) { UseShellExecute = true })) { } }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                // A launch failure shows the exception's message directly; the next Render
                // replaces it with the flow's error or clears it.
                _error.Text = ex.Message;
                _error.Visibility = Visibility.Visible;
            }
            return Task.CompletedTask;
        }
    }

    private static FrameworkElement Label(string text, Control field)
    {
        var box = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
        box.Children.Add(new TextBlock { Text = text, Margin = new Thickness(0, 0, 0, 2) });
        box.Children.Add(field);
        return box;
    }

    private Button Action(string text, Func<Task> run, bool primary)
    {
        var b = new Button { Content = text, Margin = new Thickness(0, 8, 0, 0), IsDefault = primary };
        b.Click += async (_, _) => await run();
        // Every action button is listed here so that Render can disable them all together.
        _buttons.Add(b);
        return b;
    }

    private void Render()
    {
        _error.Text = _flow.Error is { } error ? _errorText(error) : "";
        _error.Visibility = _flow.Error is null ? Visibility.Collapsed : Visibility.Visible;
        var code = _flow.PendingCode;
        // The pending code shows the user code above the verification URL on a second line.
        _code.Text = code is null ? "" : code.UserCode + Environment.NewLine + code.VerificationUrl;
        _code.Visibility = code is null ? Visibility.Collapsed : Visibility.Visible;
        // While a phone code is pending, no other sign-in can be started; the buttons come back
        // once the flow clears the code.
        foreach (var b in _buttons) b.IsEnabled = code is null;
    }
}
