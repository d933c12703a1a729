/*
 * Runs password sign-in against an AuthCloudStandIn. It checks the session token, the error for a
 * wrong password, a refresh near expiry and the sign-out after a refused refresh. Services builds
 * a fresh AuthServices over the same temporary folder and cloud, so a second instance reads the
 * tokens the first one stored, as it would after a restart. Dispose stops the cloud and deletes
 * the folder.
 */
using DravaTra.Stubs.AuthCloud;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Screens;
using Garvora.Auth.Social;
using Garvora.Platform;

namespace DravaTra.Tests.Auth;

public sealed class SignInTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("signin-").FullName;
    private readonly AuthCloudStandIn _cloud = new("anna@example.com", "s3cret", expiresIn: 3600);

    private AuthServices Services() => new(new AuthHttp(), new DpapiSecretStore(_dir, "test"),
        () => new BrandInfo { ApiBase = _cloud.ApiBase, WsUrl = "", AdminWebBase = "", Circuit = default },
        new SocialAppConfig("win-pos", "dravatra"));

    [Fact]
    public async Task Password_sign_in_raises_SignedIn_and_the_session_carries_the_token()
    {
        var auth = Services();
        var flow = new SignInFlow(new AuthServicesSignInBackend(auth, "windows"), SignInOptions.Staff);
        SignedInEvent? seen = null;
        flow.SignedIn += e => { seen = e; return Task.CompletedTask; };

        Assert.True(await flow.SignInWithPasswordAsync("anna@example.com", "s3cret"));
        Assert.Equal(Garvora.UI.Windowing.SignInVia.Password, seen?.Via);
        Assert.Equal("id-1", await auth.Sessions.CurrentIdTokenAsync());
        Assert.Equal("acc-1", auth.Sessions.CacheAccountKey);
        // The tokens survive a restart through the secret store.
        Assert.Equal("id-1", await Services().Sessions.CurrentIdTokenAsync());
    }

    [Fact]
    public async Task Wrong_password_leaves_the_cloud_error_and_no_session()
    {
        var auth = Services();
        var flow = new SignInFlow(new AuthServicesSignInBackend(auth, "windows"), SignInOptions.Staff);
        // A wrong password returns false, leaves the cloud's code invalid_credentials in
        // flow.Error and signs nobody in.
        Assert.False(await flow.SignInWithPasswordAsync("anna@example.com", "nope"));
        Assert.Equal("invalid_credentials", flow.Error);
        Assert.False(auth.Gateway.IsSignedIn);
    }

    [Fact]
    public async Task A_token_near_expiry_is_refreshed_and_a_refused_refresh_signs_out()
    {
        _cloud.ExpiresIn = 30; // inside the one-minute margin: every read refreshes
        var auth = Services();
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        Assert.Equal("id-2", await auth.Sessions.CurrentIdTokenAsync());
        // With 30 seconds left, the token is refreshed once on read, so the id token becomes id-2
        // and the cloud counts one refresh.
        Assert.Equal(1, _cloud.Refreshes);

        _cloud.Revoke();
        var refused = await Assert.ThrowsAsync<SignInException>(() => auth.Sessions.CurrentIdTokenAsync());
        // After Revoke, the refresh is refused with 401 and thrown as SignInException, and the
        // gateway ends up signed out.
        Assert.Equal(401, refused.Status);
        Assert.False(auth.Gateway.IsSignedIn);
    }

    public void Dispose()
    {
        _cloud.Dispose();
        Directory.Delete(_dir, true);
    }
}
