using System.Runtime.CompilerServices;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private partial struct avv
    {
        /// <summary>
        /// The steps of the used-birthday-gift notice are those of <see cref="ShowBirthdayUsedAsync"/>;
        /// the machine awaits that flow for <c>view</c> and completes with it.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                TaskAwaiter flow;
                if (nvk != 0)
                {
                    flow = nvm.ShowBirthdayUsedAsync(view).GetAwaiter();
                    if (!flow.IsCompleted)
                    {
                        nvk = 0;
                        nvr = flow;
                        nvl.AwaitUnsafeOnCompleted(ref flow, ref this);
                        return;
                    }
                }
                else
                {
                    flow = nvr;
                    nvr = default;
                    nvk = -1;
                }
                flow.GetResult();
            }
            catch (Exception ex)
            {
                nvk = -2;
                nvl.SetException(ex);
                return;
            }
            nvk = -2;
            nvl.SetResult();
        }

        [System.Diagnostics.DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) => nvl.SetStateMachine(stateMachine);
    }
}
