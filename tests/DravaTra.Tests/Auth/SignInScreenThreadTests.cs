/*
 * Checks that a password sign-in started on a single-threaded synchronization context raises
 * SignedIn on that same context. ScreenThread installs itself as the current context and starts
 * the sign-in. It then runs every posted callback on its own thread until the sign-in task ends,
 * and finally restores the previous context. Each test instance uses a temporary secret-store
 * folder and an AuthCloudStandIn, and Dispose removes both.
 */
using System.Collections.Concurrent;
using DravaTra.Stubs.AuthCloud;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Screens;
using Garvora.Auth.Social;
using Garvora.Platform;

namespace DravaTra.Tests.Auth;

public sealed class SignInScreenThreadTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("signin-thread-").FullName;
    private readonly AuthCloudStandIn _cloud = new("anna@example.com", "s3cret", expiresIn: 3600);

    [Fact]
    public void SignedIn_handlers_run_on_the_screen_thread_that_started_the_sign_in()
    {
        var auth = new AuthServices(new AuthHttp(), new DpapiSecretStore(_dir, "test"),
            () => new BrandInfo { ApiBase = _cloud.ApiBase, WsUrl = "", AdminWebBase = "", Circuit = default },
            new SocialAppConfig("win-pos", "dravatra"));
        var flow = new SignInFlow(new AuthServicesSignInBackend(auth, "windows"), SignInOptions.Staff);
        var screen = new ScreenThread();
        SynchronizationContext? seen = null;
        flow.SignedIn += _ => { seen = SynchronizationContext.Current; return Task.CompletedTask; };

        Assert.True(screen.Run(() => flow.SignInWithPasswordAsync("anna@example.com", "s3cret")));
        Assert.Same(screen, seen);     // the host builds the next screen here; off this thread WPF throws
    }

    /// <summary>One thread running what is posted to it, as the window's dispatcher does.</summary>
    private sealed class ScreenThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object?)> _queue = [];

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

        public T Run<T>(Func<Task<T>> start)
        {
            var before = Current;
            SetSynchronizationContext(this);
            try
            {
                var task = start();
                // The queue is closed on the thread pool once the task ends, which ends the loop
                // below. Without this, GetConsumingEnumerable would wait forever for more
                // callbacks.
                task.ContinueWith(_ => _queue.CompleteAdding(), TaskScheduler.Default);
                foreach (var (d, state) in _queue.GetConsumingEnumerable()) d(state);
                // By now the task has finished, so GetResult returns at once or rethrows the
                // sign-in's failure.
                return task.GetAwaiter().GetResult();
            }
            finally { SetSynchronizationContext(before); }
        }
    }

    public void Dispose()
    {
        _cloud.Dispose();
        Directory.Delete(_dir, true);
    }
}
