/*
 * Tests the Result helpers used on tasks and on Result<T>. It checks when each one calls its
 * functions, which error survives, and how exceptions, disposal and mapping are turned into Result
 * or Maybe values. Counters and flags record which functions ran, so skipped calls show up as
 * unchanged counts.
 */
using System;
using System.Threading.Tasks;
using Jalterex.Functional;
using Xunit;

namespace Jalterex.Tests.Functional
{
    public class TaskResultExtensionsTests
    {
        private static Task<Result> Ok() => Task.FromResult(Result.Ok());

        private static Task<Result> Fail(string error) => Task.FromResult(Result.Fail(error));

        [Fact]
        public async Task OnSuccess_runs_only_after_a_success_and_carries_the_error_over()
        {
            // Counts every function call across the four chains below.
            var runs = 0;

            // This is the only call that runs, so runs ends at 1: 432 starts from a failure, and
            // at 434 the first function's failure stops the second.
            await Ok().OnSuccess(() => runs++);
            var failed = await Fail("first").OnSuccess(() => runs++);
            // A failed Result<int> becomes a Result<string> that keeps the original error, without
            // calling the selector.
            var converted = await Task.FromResult(Result.Fail<int>("first")).OnSuccess(i => Result.Ok(i.ToString()));
            var second = await Ok().OnSuccess(() => Fail("second"), () => runs++);

            Assert.Equal(1, runs);
            Assert.Equal("first", failed.Error);
            Assert.Equal("first", converted.Error);
            Assert.Equal("second", second.Error);
        }

        [Fact]
        public async Task OnFailure_keeps_the_first_error_when_recovery_succeeds()
        {
            // On Result<int>, a successful recovery still returns the original failure with its
            // first error.
            var recovered = await Task.FromResult(Result.Fail<int>("first")).OnFailure(() => Ok());
            // A failing recovery replaces the error with its own.
            var replaced = await Task.FromResult(Result.Fail<int>("first")).OnFailure(() => Fail("second"));
            // The plain Task<Result> overload behaves differently: a successful recovery replaces
            // the failure with a success.
            var replacedPlain = await Fail("first").OnFailure(() => Ok());
            string seen = null;
            // The action overload receives the failed result itself.
            await Task.FromResult(Result.Fail<int>("first")).OnFailure(failed => seen = failed.Error);

            Assert.Equal("first", seen);
            Assert.Equal("first", recovered.Error);
            Assert.Equal("second", replaced.Error);
            Assert.True(replacedPlain.IsSuccess);
        }

        [Fact]
        public async Task OnBoth_always_runs_its_function_and_the_first_failure_wins()
        {
            var runs = 0;

            // OnBoth runs its function even after a failure (runs 1), but the earlier error is
            // kept.
            var first = await Fail("first").OnBoth(() => { runs++; return Fail("second"); });
            // Both functions run even though the first fails (runs 3), and the first failure is
            // the result.
            var second = await Ok().OnBoth(() => { runs++; return Fail("second"); }, () => runs++);

            Assert.Equal(3, runs);
            Assert.Equal("first", first.Error);
            Assert.Equal("second", second.Error);
        }

        [Fact]
        public async Task Conditional_guard_runs_only_when_the_predicate_holds_and_its_failure_replaces_the_result()
        {
            var runs = 0;

            // Conditional applies directly to a Result<int> and gives an awaitable; 5 > 3, so the
            // guard runs and its failure replaces the value.
            var guarded = await Result.Ok(5).Conditional(i => i > 3, () => { runs++; return Fail("guard"); });
            // 1 fails the predicate, so the guard is skipped and the value stays.
            var skipped = await Result.Ok(1).Conditional(i => i > 3, () => { runs++; return Fail("guard"); });
            // On a failure, the predicate is not even evaluated, which keeps runs at 1.
            var failed = await Result.Fail<int>("first").Conditional(i => { runs++; return true; }, () => Ok());

            Assert.Equal(1, runs);
            Assert.Equal("guard", guarded.Error);
            Assert.Equal(1, skipped.Value);
            Assert.Equal("first", failed.Error);
        }

        [Fact]
        public async Task Ensure_uses_its_message_only_when_the_predicate_rejects_a_success()
        {
            // 1 fails the predicate, so the message becomes the error.
            var rejected = await Task.FromResult(Result.Ok(1)).Ensure(i => i > 3, "too small");
            // An existing failure keeps its own error, and the message is not used.
            var failed = await Task.FromResult(Result.Fail<int>("first")).Ensure(i => i > 3, "too small");
            var accepted = await Task.FromResult(Result.Ok(5)).Ensure(i => i > 3, "too small");

            Assert.Equal("too small", rejected.Error);
            Assert.Equal("first", failed.Error);
            Assert.Equal(5, accepted.Value);
        }

        [Fact]
        public async Task UsingAsync_disposes_the_target_after_the_awaited_work()
        {
            var target = new Target();
            // Starts true so the check at 512 passes only if the work really ran and saw the
            // target still alive.
            var disposedDuringWork = true;

            var value = await target.UsingAsync(async result =>
            {
                var t = (await result).Value;
                // Task.Yield forces a real suspension, so disposal that did not wait for the work
                // would already have happened by the next line.
                await Task.Yield();
                disposedDuringWork = t.Disposed;
                return 7;
            });

            Assert.Equal(7, value);
            Assert.False(disposedDuringWork);
            Assert.True(target.Disposed);
        }

        [Fact]
        public async Task Try_turns_a_thrown_exception_into_the_empty_value_or_a_failure_with_its_message()
        {
            // Always throws, so each Try overload's catch path is taken.
            Func<int, string> thrower = i => throw new InvalidOperationException("boom");

            // With a Func, an exception becomes an empty Maybe.
            var empty = await Task.FromResult(Result.Ok(1)).Try(thrower);
            // With an Action, the exception becomes a failure carrying its message.
            var failure = await Task.FromResult(Result.Ok(1)).Try(i => { thrower(i); });
            var value = await Task.FromResult(Result.Ok(1)).Try(i => i.ToString());

            Assert.True(empty.HasNoValue);
            Assert.Equal("boom", failure.Error);
            Assert.Equal("1", value.Value);
        }

        [Fact]
        public async Task ToTaskResult_wraps_as_success_and_MapAsync_chains_the_value()
        {
            // MapAsync maps 2 to 20 inside the task, and ToTaskResult wraps it as a success.
            var mapped = await Task.FromResult(2).MapAsync(i => Task.FromResult(i * 10)).ToTaskResult();

            Assert.True(mapped.IsSuccess);
            Assert.Equal(20, mapped.Value);
        }

        /// <summary>
        /// Records disposal so the test can check when UsingAsync disposed it.
        /// </summary>
        private sealed class Target : IDisposable
        {
            public bool Disposed { get; private set; }

            public void Dispose() => Disposed = true;
        }
    }
}
