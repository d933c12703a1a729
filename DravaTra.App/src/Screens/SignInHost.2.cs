using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using Garvora.UI.Localization;

namespace DravaTra.App.Screens;
/// <summary>
/// Хост входа: держит <see cref="SignInFlow"/> и показывает экран входа; после события
/// <see cref="SignInFlow.SignedIn"/> вызывает переданный колбэк.
/// </summary>
public sealed class SignInHost : UserControl
{
    // код устройства выдаётся только как device или self
    public static readonly SignInOptions Options = SignInOptions.Staff with { DeviceCodeAs = ["device", "self"] };

    public SignInHost(AuthServices auth, System.Func<Task> onSignedIn)
    {
        Flow = new SignInFlow(new AuthServicesSignInBackend(auth, "windows", org: null), Options)
        {
            Language = GarvoraLanguage.Current,
        };
        // The callback is awaited inside an async void handler, so an exception it throws is not
        // caught by the flow.
        Flow.SignedIn += async _ => await onSignedIn();
        Content = new SignInView(Flow, "DravaTra");
    }

    public SignInFlow Flow { get; }
}
