/*
 * Async helpers for chaining Result, Result<T> and plain tasks in railway style. Most methods
 * await the incoming task, check IsSuccess or IsFailure, and then either pass the earlier outcome
 * along or call the supplied delegate, so calls can be chained. OnSuccess continues only past
 * success and OnFailure reacts only to failure. OnBoth usually runs its delegate either way,
 * Conditional picks one of two branches with a predicate, and Ensure turns a failed predicate into
 * an error. The Try overloads turn exceptions into an empty Maybe or a failed Result, one of them
 * logging through log4net. UsingAsync disposes its target after the chained work ends, and the
 * class holds no state.
 */
using System;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.Functional
{
    /// <summary>
    /// Outside the Try overloads, an exception from an awaited task or from a delegate reaches the
    /// caller unchanged rather than becoming a failed Result.
    /// </summary>
    public static class TaskResultExtensions
    {
        public static async Task<Result<T>> ToTaskResult<T>(this T value)
        {
            // Wraps a plain value in an already-completed successful result, so a synchronous
            // value can start an asynchronous chain.
            return await Task.FromResult(Result.Ok(value));
        }
        public static async Task<Result<T>> ToTaskResult<T>(this Task<T> value)
        {
            // A faulted or cancelled input task rethrows here; only a normal completion becomes
            // Result.Ok.
            return Result.Ok(await value);
        }
        public static async Task<TResult> MapAsync<TSource, TResult>(this Task<TSource> @this, Func<TSource, Task<TResult>> fn)
        {
            // Plain mapping with no Result checks: the source task is awaited first, its value
            // goes to fn, and fn's task is then awaited.
            return await fn(await @this);
        }
        public static async Task<TResult> MapAsync<TSource, TResult>(this TSource @this, Func<TSource, Task<TResult>> fn)
        {
            return await fn(@this);
        }
        public static async Task<TResult> MapAsync<TSource, TResult>(this Task<TSource> @this, Func<TSource, TResult> fn)
        {
            return fn(await @this);
        }

        public static async Task<Result> OnSuccess(this Task<Result> taskResult, Func<Task<Result>> func)
        {
            var result = await taskResult;
            // On failure func is never called and the same failed result is returned.
            if (result.IsFailure)
            {
                return result;
            }

            return await func();
        }

        public static async Task<Result<T>> OnSuccess<T>(this Result<T> result, Func<T, Task> action)
        {
            // The action is awaited only on success; either way the original result is returned,
            // so the action cannot change the outcome.
            if (result.IsSuccess)
            {
                await action(result.Value);
            }

            return result;
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Task<Result<K>>> func)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                // Only the error text carries over into a new failed Result<K>, since the failed
                // Result<T> is of the wrong type to return.
                return Result.Fail<K>(result.Error);
            }

            return await func(result.Value);
        }
        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Result<K>> func)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                return Result.Fail<K>(result.Error);
            }

            return func(result.Value);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result> taskResult, Func<Task<Result<T>>> func)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                return Result.Fail<T>(result.Error);
            }

            return await func();
        }

        public static async Task<Result> OnSuccess<T>(this Result<T> result, Func<T, Task<Result>> func)
        {
            if (result.IsFailure)
            {
                // On failure only the error string is kept; on success the value goes to func, and
                // func's Result becomes the outcome.
                return Result.Fail<T>(result.Error);
            }

            return await func(result.Value);
        }

        /// <summary>
        /// Runs the first step, then func, then action. The action fires only when both steps
        /// succeed, and the second step's result is returned. For example, Ok followed by Fail("x")
        /// gives Fail("x") and skips action.
        /// </summary>
        public static async Task<Result> OnSuccess(this Task<Result> taskResult, Func<Task<Result>> func, Action action)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                return Result.Fail(result.Error);
            }

            var result2 = await func();
            if (result2.IsFailure)
            {
                return Result.Fail(result2.Error);
            }

            action();

            return result2;
        }
        public static async Task<Result> OnSuccess(this Task<Result> taskResult, Action action)
        {
            var result = await taskResult;
            // After awaiting, hands the work to the synchronous OnSuccess overload on Result.
            return result.OnSuccess(action);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> taskResult, Action<T> action)
        {
            var result = await taskResult;

            if (result.IsSuccess)
            {
                // The action receives the value only on success; the awaited result, success or
                // failure, is returned as is.
                action(result.Value);
            }

            return result;
        }

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> taskResult, Func<T, Task<Result>> func)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                return result;
            }

            return await func(result.Value);
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Result<T> result, Func<T, Task<Result<K>>> func)
        {
            if (result.IsFailure)
            {
                return Result.Fail<K>(result.Error);
            }

            return await func(result.Value);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Result result, Func<Task<Result<T>>> func)
        {
            if (result.IsFailure)
            {
                return Result.Fail<T>(result.Error);
            }

            return await func();
        }

        public static async Task<Result> OnSuccess(this Result result, Func<Task<Result>> func)
        {
            if (result.IsFailure)
            {
                return Result.Fail(result.Error);
            }

            return await func();
        }

        public static async Task<Result> OnFailure(this Task<Result> taskResult, Func<Task<Result>> func)
        {
            var result = await taskResult;
            // Recovery: a success passes through, while a failure is replaced by whatever func
            // returns, so a successful func puts the chain back on success.
            if (result.IsSuccess)
            {
                return result;
            }

            return await func();
        }
        public static async Task<Result> OnFailure(this Task<Result> taskResult, Func<Result> func)
        {
            var result = await taskResult;
            if (result.IsSuccess)
            {
                return result;
            }

            return func();
        }

        public static async Task<Result> OnFailure(this Task<Result> taskResult, Action<Result> action)
        {
            var result = await taskResult;
            if (result.IsSuccess)
            {
                return result;
            }

            // The handler sees the failed result, and that same failure is then returned.
            action(result);

            return result;
        }

        public static async Task<Result> OnFailure(this Task<Result> taskResult, Action action)
        {
            var result = await taskResult;
            if (result.IsSuccess)
            {
                return result;
            }

            action();

            return result;
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Func<Task<Result>> func)
        {
            var result = await taskResult;
            if (result.IsSuccess)
            {
                return result;
            }

            // func runs only on failure, but the outcome stays failed either way. If func succeeds
            // the original error is kept; if func fails, its error replaces it. For example,
            // Fail("a") with func giving Fail("b") yields Fail("b").
            var result2 = await func();
            if (result2.IsSuccess)
            {
                return Result.Fail<T>(result.Error);
            }

            return Result.Fail<T>(result2.Error);
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Action action)
        {
            var result = await taskResult;
            // The action runs only on failure and the result is returned unchanged.
            if (result.IsFailure)
            {
                action();
            }

            return result;
        }

        /// <summary>
        /// The action sees the failed result, since a failure carries no value.
        /// </summary>
        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Action<Result<T>> action)
        {
            var result = await taskResult;
            if (result.IsFailure)
            {
                action(result);
            }

            return result;
        }

        public static async Task<Result> OnBoth(this Task<Result> resultTask, Func<Task<Result>> func)
        {
            var result = await resultTask;
            // Both steps always run in order, even when the first failed, and the first failure
            // wins. Fail("a") then Fail("b") returns Fail("a"), while Ok then Fail("b") returns
            // Fail("b").
            var result2 = await func();

            return result.IsFailure ? result : result2;
        }

        public static async Task<Result> OnBoth(this Task<Result> resultTask, Action action)
        {
            var result = await resultTask;

            // Runs after the task completes, whatever its outcome, but not when awaiting the task
            // throws.
            action();

            return result;
        }

        public static async Task<Result<T>> OnBoth<T>(this Task<Result<T>> resultTask, Action action)
        {
            var result = await resultTask;

            // The action runs on success and failure alike and cannot change the returned result.
            action();

            return result;
        }

        public static async Task<T> OnBoth<T>(this Task<T> resultTask, Action action)
        {
            var result = await resultTask;

            // Works on any task, not only Result tasks; the value is returned after the action
            // runs.
            action();

            return result;
        }

        public static async Task<Result> OnBoth<T>(this Task<Result<T>> resultTask, Func<Task<Result>> func)
        {
            var result = await resultTask;
            // This overload skips func when the first result failed and returns that failure;
            // otherwise func's result is returned.
            if (result.IsFailure)
            {
                return result;
            }
            
            return await func();
        }

        public static async Task<T> OnBoth<T>(this Task<Result> resultTask, Func<Result, Task<T>> func)
        {
            var result = await resultTask;

            // func sees the whole result, success or failure, and its output replaces it, so the
            // chain can leave Result here.
            return await func(result);
        }

        public static async Task<Result> OnBoth(this Task<Result> resultTask, Action<Result> action)
        {
            var result = await resultTask;

            action(result);

            return result;
        }

        public static async Task<Result> OnBoth(this Task<Result> resultTask, Func<Task<Result>> func, Action action)
        {
            var result = await resultTask;
            // Both steps run, and action follows func whether or not either failed. The first
            // failure is returned, otherwise result2.
            var result2 = await func();
            
            action();

            return result.IsFailure ? result : result2;
        }

        public static async Task<K> OnBoth<T, K>(this Task<Result<T>> resultTask, Func<Result<T>, Task<K>> func)
        {
            var result = await resultTask;

            // func receives the Result<T> itself, failed or not, and its value of any type becomes
            // the outcome.
            return await func(result);
        }

        public static async Task<Result<T>> OnBoth<T>(this Task<Result<T>> resultTask, Action<Result> action)
        {
            var result = await resultTask;

            // The action sees the result whatever its state, and the awaited result is returned.
            action(result);

            return result;
        }
        public static async Task<T> OnBoth<T>(this Task<T> resultTask, Action<T> action)
        {
            var result = await resultTask;

            // The action gets the awaited value itself, and that value is returned.
            action(result);

            return result;
        }

        public static async Task<Result<K>> Conditional<T, K>(this Result<T> result, Func<T, bool> predicate, Func<T, Task<Result<K>>> onSuccess, Func<T, Task<Result<K>>> onFailure)
        {
            // A failure ends the call before the predicate runs. Otherwise the predicate picks
            // onSuccess or onFailure, and both receive the value; here the names follow the
            // predicate, not the result state.
            if (result.IsFailure)
            {
                return Result.Fail<K>(result.Error);
            }

            if (predicate(result.Value))
            {
                return await onSuccess(result.Value);
            }

            return await onFailure(result.Value);
        }

        public static async Task<Result> Conditional<T>(this Result<T> result, Func<T, bool> predicate, Func<T, Task<Result>> onSuccess, Func<T, Task<Result>> onFailure)
        {
            if (result.IsFailure)
            {
                // Gives an untyped failure carrying only the error; onSuccess and onFailure return
                // untyped results too.
                return Result.Fail(result.Error);
            }

            if (predicate(result.Value))
            {
                return await onSuccess(result.Value);
            }

            return await onFailure(result.Value);
        }

        public static async Task<Result<T>> Conditional<T>(this Result<T> result, Func<T, bool> predicate, Func<Task<Result>> func)
        {
            if (result.IsFailure)
            {
                return Result.Fail<T>(result.Error);
            }

            // When the predicate holds, func works as a side check: its failure replaces the
            // result with func's error, and its success returns the original result.
            if (predicate(result.Value))
            {
                var result2 = await func();
                if (result2.IsFailure)
                {
                    return Result.Fail<T>(result2.Error);
                }

                return result;
            }
            
            // When the predicate is false, a new successful Result<T> with the same value is
            // returned rather than the original instance.
            return Result.Ok<T>(result.Value);
        }

        public static async Task<T> Conditional<T>(this Task<T> taskResult, Func<T, bool> predicate, Func<T> onSuccess, Func<T> onFailure)
        {
            var result = await taskResult;
            // There is no Result here. Only the predicate sees the awaited value, and onSuccess or
            // onFailure produce the return value without it.
            if (predicate(result))
            {
                return onSuccess();
            }

            return onFailure();

        }
        public static async Task<T> Conditional<T>(this Task<T> taskResult, Func<T, bool> predicate, Action onSuccess, Action onFailure)
        {
            var result = await taskResult;
            // The awaited value is returned unchanged; the branch only chooses which side effect
            // runs.
            if (predicate(result))
            {
                onSuccess();
            }
            else
            {
                onFailure();
            }

            return result;
        }

        public static async Task<K> Conditional<T, K>(this Task<T> taskResult, Func<T, bool> predicate, Func<Task<K>> onSuccess, Func<Task<K>> onFailure)
        {
            var result = await taskResult;
            // The chosen branch's own task supplies the result, of a type unrelated to T.
            if (predicate(result))
            {
                return await onSuccess();
            }

            return await onFailure();
        }
        
        public static async Task<K> Conditional<T, K>(this Task<T> taskResult, Func<T, bool> predicate, Func<T, Task<K>> onSuccess, Func<T, Task<K>> onFailure)
        {
            var result = await taskResult;
            // Like the overload above, but each branch also receives the awaited value.
            if (predicate(result))
            {
                return await onSuccess(result);
            }

            return await onFailure(result);
        }

        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> taskResult, Func<T, bool> predicate, string errorMessage)
        {
            var result = await taskResult;
            // Example: Ok(5) with predicate x > 10 and "too small" gives Fail("too small"), while
            // Fail("e") stays Fail("e") and the predicate never runs.
            if (result.IsFailure)
            {
                return Result.Fail<T>(result.Error);
            }

            if (!predicate(result.Value))
            {
                return Result.Fail<T>(errorMessage);
            }

            // On success a new Ok with the same value is built rather than the awaited instance
            // being returned.
            return Result.Ok(result.Value);
        }

        public static async Task<K> UsingAsync<T, K>(this T target, Func<Task<Result<T>>, Task<K>> func) where T : IDisposable
        {
            // Because the await sits inside the using block, the target is disposed only after
            // func's task finishes, and also when func throws.
            using (target)
            {
                // The target goes to func as an already-completed successful result, so func can
                // chain on it directly.
                return await func(target.ToTaskResult());
            }
        }

        public static async Task<Maybe<K>> Try<T, K>(this Task<Result<T>> taskResult, Func<T, Task<K>> func)
        where K : class
        {
            try
            {
                // Awaiting inside the try means a faulted input task is caught too, not only
                // exceptions from func.
                var result = await taskResult;

                if (result.IsFailure)
                {
                    // K is a class, so default(K) is null, and it is converted into the Maybe<K>
                    // return, as the success value is below. A failed result and a thrown
                    // exception give the same outcome, so callers cannot tell them apart.
                    return default(K);
                }

                return await func(result.Value);
            }
            catch (Exception)
            {
                return default(K);
            }
        }

        public static async Task<Maybe<K>> Try<T, K>(this Task<Result<T>> taskResult, Func<T, K> func)
            where K : class
        {
            try
            {
                var result = await taskResult;

                if (result.IsFailure)
                {
                    return default(K);
                }

                // Synchronous version of the overload above; func's return value is converted to
                // Maybe<K> in the same way.
                return func(result.Value);
            }
            catch (Exception)
            {
                return default(K);
            }
        }

        /// <summary>
        /// Here the outcome keeps its reason: a failed input keeps its error, and an exception's
        /// message becomes the error.
        /// </summary>
        public static async Task<Result> Try<T>(this Task<Result<T>> taskResult, Action<T> action)
        {
            try
            {
                var result = await taskResult;

                if (result.IsFailure)
                {
                    return Result.Fail(result.Error);
                }

                action(result.Value);

                // Success yields a fresh untyped Ok, so the value is not passed on.
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        public static async Task<Maybe<K>> Try<T, K>(this Task<Result<T>> taskResult, Func<T, Task<K>> func, ILog logger)
        where K : class
        {
            try
            {
                // Failed results return empty without logging; only caught exceptions are logged.
                var result = await taskResult;

                if (result.IsFailure)
                {
                    return default(K);
                }

                return await func(result.Value);
            }
            catch (Exception ex)
            {
                // The caught exception goes to the given log4net logger before the empty Maybe is
                // returned.
                logger.Error("Try error :", ex);
                return default(K);
            }
        }
    }
}
