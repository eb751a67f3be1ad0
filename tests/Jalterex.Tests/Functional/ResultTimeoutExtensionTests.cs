/*
 * Tests ResultTimeoutExtension.ExecuteWithTimeout. It hands the operation a cancellation token and
 * returns the operation's outcome if it ends within the limit in milliseconds. Otherwise it
 * returns a failure with the given message, or an empty Maybe, and cancels that token. Overloads
 * cover Result, Maybe, Result<T> and plain values.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Xunit;

namespace Jalterex.Tests.Functional
{
    public class ResultTimeoutExtensionTests
    {
        [Fact]
        public async Task An_operation_that_finishes_in_time_gives_its_result()
        {
            // A plain value that finishes in time is wrapped as a success.
            var wrapped = await ResultTimeoutExtension.ExecuteWithTimeout(ct => Task.FromResult("done"), 5000, "late", CancellationToken.None);
            // A Result returned by the operation passes through unchanged, so its own error is not
            // replaced by the timeout message.
            var passed = await ResultTimeoutExtension.ExecuteWithTimeout(ct => Task.FromResult(Result.Fail<string>("own")), 5000, "late", CancellationToken.None);

            Assert.True(wrapped.IsSuccess);
            Assert.Equal("done", wrapped.Value);
            Assert.Equal("own", passed.Error);
        }

        [Fact]
        public async Task An_operation_that_does_not_finish_times_out_and_its_token_is_cancelled()
        {
            // Each operation stores the token it receives, so cancellation can be checked after
            // the calls return.
            var tokens = new CancellationToken[4];

            // A TaskCompletionSource that is never completed gives a task that never ends, so each
            // call must hit its 20 ms limit.
            var plain = await ResultTimeoutExtension.ExecuteWithTimeout(ct => { tokens[0] = ct; return new TaskCompletionSource<Result>().Task; }, 20, "late", CancellationToken.None);
            var maybe = await ResultTimeoutExtension.ExecuteWithTimeout(ct => { tokens[1] = ct; return new TaskCompletionSource<Maybe<string>>().Task; }, 20, "late", CancellationToken.None);
            var result = await ResultTimeoutExtension.ExecuteWithTimeout(ct => { tokens[2] = ct; return new TaskCompletionSource<Result<string>>().Task; }, 20, "late", CancellationToken.None);
            var value = await ResultTimeoutExtension.ExecuteWithTimeout(ct => { tokens[3] = ct; return new TaskCompletionSource<string>().Task; }, 20, "late", CancellationToken.None);

            Assert.Equal("late", plain.Error);
            // The Maybe overload has no error to carry, so a timeout shows up as an empty value.
            Assert.True(maybe.HasNoValue);
            Assert.Equal("late", result.Error);
            Assert.True(value.IsFailure);
            Assert.Equal("late", value.Error);
            // Every token must be cancelled by the time its call has returned.
            Assert.All(tokens, token => Assert.True(token.IsCancellationRequested));
        }
    }
}
