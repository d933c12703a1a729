/*
 * Runs the used-birthday-gift notice by awaiting ShowBirthdayUsedAsync(view), and completes or
 * faults with that flow.
 */
using System.Runtime.CompilerServices;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private partial struct BirthdayUsedStateMachine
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
                // A resumePoint other than 0 means a first entry, which starts the flow; 0 means a
                // resume after a suspended await.
                if (resumePoint != 0)
                {
                    flow = owner.ShowBirthdayUsedAsync(view).GetAwaiter();
                    if (!flow.IsCompleted)
                    {
                        // The awaiter is stored so the resume can take it back and read its
                        // result.
                        resumePoint = 0;
                        flowAwaiter = flow;
                        builder.AwaitUnsafeOnCompleted(ref flow, ref this);
                        return;
                    }
                }
                else
                {
                    flow = flowAwaiter;
                    flowAwaiter = default;
                    resumePoint = -1;
                }
                // GetResult rethrows a failure of the flow, and the catch below turns it into the
                // task's exception.
                flow.GetResult();
            }
            catch (Exception ex)
            {
                resumePoint = -2;
                builder.SetException(ex);
                return;
            }
            // -2 marks the machine as finished, whether it succeeded or failed.
            resumePoint = -2;
            builder.SetResult();
        }

        [System.Diagnostics.DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
    }
}
