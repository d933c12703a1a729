namespace Garvora.Auth.Screens;

/// <summary>
/// The sign-in screen's logic: runs one sign-in at a time (password, social callback, device code
/// polled until approved or expired), keeps the last error code for the screen, and raises
/// <see cref="SignedIn"/> when it succeeds.
/// </summary>
public sealed class SignInFlow(AuthServicesSignInBackend backend, SignInOptions options)
{
    private int _busy;

    public SignInOptions Options => options;

    /// <summary>The language the screen shows and sends with a social sign-in.</summary>
    public string? Language { get; set; }

    public string? Error { get; private set; }

    /// <summary>The device code on show while it waits for approval.</summary>
    public DeviceCodeStart? PendingCode { get; private set; }

    public event Func<SignedInEvent, Task>? SignedIn;

    public event Action? Changed;

    public Task<bool> SignInWithPasswordAsync(string email, string password, CancellationToken ct = default) =>
        options.Password ? RunAsync(async () =>
        {
            await backend.Auth.Gateway.SignInWithPasswordAsync(email, password, ct).ConfigureAwait(false);
            return new SignedInEvent(Garvora.UI.Windowing.SignInVia.Password, null);
        }) : Task.FromResult(false);

    /// <summary>The browser address that starts a social sign-in in <see cref="Language"/>.</summary>
    public string SocialStartUrl() => backend.Auth.Gateway.SocialStartUrl(backend.Auth.Social.RedirectUri, Language);

    public Task<bool> CompleteSocialAsync(string callbackUrl, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            await backend.Auth.Gateway.CompleteSocialAsync(callbackUrl, ct).ConfigureAwait(false);
            return new SignedInEvent(Garvora.UI.Windowing.SignInVia.Social, null);
        });

    /// <summary>Shows a device code and polls at its interval until approved (true), refused or expired.</summary>
    public Task<bool> SignInWithDeviceCodeAsync(CancellationToken ct = default) =>
        options.DeviceCode ? RunAsync(async () =>
        {
            var start = await backend.Auth.Gateway.StartDeviceCodeAsync(backend.Platform, options.DeviceCodeAs, ct).ConfigureAwait(false);
            PendingCode = start;
            Changed?.Invoke();
            try
            {
                while (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < start.ExpiresAtMs)
                {
                    await Task.Delay(TimeSpan.FromSeconds(start.IntervalSeconds), ct).ConfigureAwait(false);
                    if (await backend.Auth.Gateway.PollDeviceCodeAsync(start.DeviceCode, ct).ConfigureAwait(false) is { } done)
                        return new SignedInEvent(Garvora.UI.Windowing.SignInVia.Device, DeviceCodeIdentity.From(done.Device));
                }
                throw new SignInException(410, "expired_token");
            }
            finally { PendingCode = null; }
        }) : Task.FromResult(false);

    private async Task<bool> RunAsync(Func<Task<SignedInEvent>> attempt)
    {
        if (Interlocked.Exchange(ref _busy, 1) == 1) return false;
        Error = null;
        Changed?.Invoke();
        try
        {
            // Both awaits come back to the caller's context (the screen's thread), where the handlers show the next screen.
            var e = await attempt();
            if (SignedIn is { } handlers)
                foreach (var h in handlers.GetInvocationList().Cast<Func<SignedInEvent, Task>>())
                    await h(e);
            return true;
        }
        catch (SignInException ex) { Error = ex.Code; return false; }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException) { Error = "network"; return false; }
        finally
        {
            Interlocked.Exchange(ref _busy, 0);
            Changed?.Invoke();
        }
    }
}
