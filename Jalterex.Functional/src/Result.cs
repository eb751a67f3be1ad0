using System;

namespace Jalterex.Functional
{
    /// <summary>
    /// The outcome of an operation: a success, or a failure carrying its error message.
    /// </summary>
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public static Result Ok()
        {
            return new Result(true, null);
        }

        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(value, true, null);
        }

        public static Result Fail(string error)
        {
            return new Result(false, error);
        }

        public static Result<T> Fail<T>(string error)
        {
            return new Result<T>(default(T), false, error);
        }
    }

    /// <summary>
    /// A result that carries a value on success. It passes wherever a Result is expected.
    /// </summary>
    public class Result<T> : Result
    {
        internal Result(T value, bool isSuccess, string error)
            : base(isSuccess, error)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class ResultExtensions
    {
        /// <summary>
        /// The action runs only for a success, and the same result is returned.
        /// </summary>
        public static Result OnSuccess(this Result result, Action action)
        {
            if (result.IsSuccess)
            {
                action();
            }

            return result;
        }
    }
}
