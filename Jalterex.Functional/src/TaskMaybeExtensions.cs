using System;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.Functional
{
    public static class TaskMaybeExtensions
    {
        /// <summary>
        /// Converts Task<Maybe> to Task<Result>. If Maybe has no value, returns Result containing only error message.
        /// </summary>
        /// <typeparam name="T">Type of object in Maybe</typeparam>
        /// <param name="maybeTask">Task that contains Maybe</param>
        /// <param name="errorMessage">Error message in case Maybe has no value</param>
        /// <returns>Task that contains Result</returns>
        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybeTask, string errorMessage) where T : class
        {
            // A faulted or cancelled maybeTask rethrows here; only a missing value becomes a
            // failed Result, never an exception.
            var maybe = await maybeTask;

            return maybe.HasNoValue ? Result.Fail<T>(errorMessage) : Result.Ok<T>(maybe.Value);
        }
        
        /// <summary>
        /// Converts Task<Maybe> to Task<Result>. If Maybe has no value, returns Result containing only error message.
        /// </summary>
        /// <typeparam name="T">Type of object in Maybe</typeparam>
        /// <param name="maybeTask">Task that contains Maybe</param>
        /// <param name="errorMessage">Error message in case Maybe has no value</param>
        /// <returns>Task that contains Result</returns>
        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybeTask, string errorMessage, ILog log) where T : class
        {
            var maybe = await maybeTask;

            // The log is touched only on this branch, so a null log goes unnoticed while values
            // keep arriving.
            if (maybe.HasNoValue)
            {
                // The same text is logged and stored in the Result, so log entries match what
                // callers see.
                log.Error(errorMessage);
                return Result.Fail<T>(errorMessage);
            }

            return Result.Ok<T>(maybe.Value);            
        }

        /// <summary>
        /// Executes 'OnSuccess' function if result was successfull
        /// </summary>
        public static async Task<Maybe<T>> OnSuccess<T>(this Task<Result> taskResult, Func<Task<Maybe<T>>> func) where T : class
        {
            Result result = await taskResult;

            // On failure func is never called, so its side effects are skipped and the caller gets
            // an empty value built from a null T.
            if (result.IsFailure)
                return await Task.FromResult<T>(null);
            else             
                return await func();
        }

        /// <summary>
        /// Executes 'OnSuccess' function if result was successfull
        /// </summary>
        public static async Task<Maybe<K>> OnSuccess<T, K>(this Result<T> result, Func<T, Task<Maybe<K>>> func) where K : class
        {
            if (result.IsFailure)
            {
                // The failed result's Value is never read, since reading it on failure is not
                // expected to be valid.
                return await Task.FromResult<K>(null);
            }                
            else
            {                
                return await func(result.Value);
            }                
        }

        /// <summary>
        /// Executes 'OnSuccess' function if result was successfull
        /// </summary>
        public static async Task<Maybe<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Maybe<K>> action) where T : class where K : class
        {
            var result = await taskResult;

            // Unlike the overloads above, action runs synchronously on success, and failure yields
            // a null in place of the Maybe.
            return result.IsSuccess ? action(result.Value) : null;
        }
    }
}
