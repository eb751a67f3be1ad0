/*
 * Races an operation that takes a cancellation token against a delay. If the operation is still
 * running when the delay ends, the token handed to the operation is cancelled and a timeout
 * outcome is returned. Otherwise the operation's own result is awaited and passed through. The
 * four overloads share this pattern and differ only in what they return.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class ResultTimeoutExtension
    {
        #region ExecuteWithTimeout
        public static async Task<Result> ExecuteWithTimeout(Func<CancellationToken, Task<Result>> func,
            int timeout, string timeoutMessage, CancellationToken cancellationToken)
        {
            using (var source = new CancellationTokenSource())
            {
                var profileLoadTask = func(source.Token);
                // The timeout is in milliseconds. The caller's token cancels only the delay, not
                // the operation. If that token fires first, an unfinished operation is reported as
                // a timeout.
                await Task.WhenAny(profileLoadTask, Task.Delay(timeout, cancellationToken));

                // IsCompleted is also true for faulted or cancelled tasks, so those reach the
                // await below, which rethrows their exception.
                if (profileLoadTask.IsCompleted == false)
                {
                    source.Cancel();
                    return Result.Fail(timeoutMessage);
                }

                return await profileLoadTask;
            }
        }

        public static async Task<Maybe<T>> ExecuteWithTimeout<T>(Func<CancellationToken,
            Task<Maybe<T>>> func, int timeout, string timeoutMessage, CancellationToken cancellationToken) where T : class
        {
            using (var source = new CancellationTokenSource())
            {
                var loadTask = func(source.Token);
                await Task.WhenAny(loadTask, Task.Delay(timeout, cancellationToken));

                if (loadTask.IsCompleted == false)
                {
                    source.Cancel();
                    // For Maybe, a timeout yields null rather than a failure carrying
                    // timeoutMessage.
                    return null;
                }

                return await loadTask;
            }
        }

        public static async Task<Result<T>> ExecuteWithTimeout<T>(
            Func<CancellationToken, Task<Result<T>>> func, int timeout, string timeoutMessage,
            CancellationToken cancellationToken)
        {
            using (var source = new CancellationTokenSource())
            {
                var loadTask = func(source.Token);
                await Task.WhenAny(loadTask, Task.Delay(timeout, cancellationToken));

                if (loadTask.IsCompleted == false)
                {
                    source.Cancel();
                    return Result.Fail<T>(timeoutMessage);
                }

                return await loadTask;
            }
        }

        public static async Task<Result<T>> ExecuteWithTimeout<T>(
            Func<CancellationToken, Task<T>> func, int timeout, string timeoutMessage,
            CancellationToken cancellationToken)
        {
            using (var source = new CancellationTokenSource())
            {
                var task = func(source.Token);
                await Task.WhenAny(task, Task.Delay(timeout, cancellationToken));

                if (task.IsCompleted == false)
                {
                    source.Cancel();
                    return Result.Fail<T>(timeoutMessage);
                }

                // A plain value is wrapped as a success, and an exception from the operation
                // propagates instead of becoming a failed Result.
                return Result.Ok(await task);
            }
        }
        #endregion
    }
}
