/*
 * Hosts the shared sign-in view on the till. It builds a flow over the given auth services with
 * these staff options and the current language, and forwards each SignedIn event to the caller's
 * callback.
 */
using System;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using Garvora.UI.Localization;

namespace DravaTra.App.Screens;

/// <summary>
/// Staff sign-in host for the till (wraps the shared <see cref="SignInView"/>).
/// </summary>
public sealed class SignInHost : System.Windows.Controls.UserControl
{
    /// <summary>
    /// The with expression copies the staff preset and overrides only DeviceCodeAs, leaving the
    /// shared preset itself unchanged.
    /// </summary>
    public static readonly SignInOptions Options =
        SignInOptions.Staff with
        {
            DeviceCodeAs = ["device", "self"],
        };

    public SignInHost(AuthServices auth, Func<SignedInEvent, Task> onSignedIn)
    {
        var backend = new AuthServicesSignInBackend(auth, "windows");
        Flow = new SignInFlow(backend, Options) { Language = GarvoraLanguage.Current };
        Flow.SignedIn += async e => await onSignedIn(e);
        Content = new SignInView(Flow, "DravaTra");
    }

    public SignInFlow Flow { get; }
}
