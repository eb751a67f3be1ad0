/*
 * Tests the Task<Maybe> and Maybe-returning extensions. ToResult turns an empty Maybe into a
 * failure with the given text and can log it. OnSuccess calls its function only after a successful
 * Result and otherwise yields an empty Maybe.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalterex.Functional;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Jalterex.Tests.Functional
{
    public class TaskMaybeExtensionsTests
    {
        [Fact]
        public async Task ToResult_turns_an_empty_value_into_a_failure_and_a_value_into_a_success()
        {
            // A null passed as the Maybe counts as no value.
            var empty = await Task.FromResult<Maybe<string>>(null).ToResult("missing");
            var value = await Task.FromResult<Maybe<string>>("found").ToResult("missing");

            Assert.True(empty.IsFailure);
            Assert.Equal("missing", empty.Error);
            Assert.True(value.IsSuccess);
            Assert.Equal("found", value.Value);
        }

        [Fact]
        public async Task ToResult_with_a_log_logs_the_message_once()
        {
            // A repository named by a new Guid keeps other tests' log events away from this
            // MemoryAppender, which holds events in memory for inspection.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(repository, appender);
            var log = LogManager.GetLogger(repository.Name, "maybe");

            var result = await Task.FromResult<Maybe<string>>(null).ToResult("missing", log);

            Assert.Equal("missing", result.Error);
            // Single fails on zero or several events, so the message must be logged exactly once.
            Assert.Equal("missing", appender.GetEvents().Single().RenderedMessage);
        }

        [Fact]
        public async Task OnSuccess_does_not_call_its_function_after_a_failure()
        {
            var called = false;
            // The flag records any call of the function by an overload that should have skipped
            // it.
            Func<Task<Maybe<string>>> func = () => { called = true; return Task.FromResult<Maybe<string>>("x"); };

            // Three overload shapes are covered: Task<Result> with a function, Result<int> with a
            // selector, and Task<Result<string>> with a selector returning a Maybe directly.
            var afterFailure = await Task.FromResult(Result.Fail("broken")).OnSuccess(func);
            var afterFailedValue = await Result.Fail<int>("broken").OnSuccess(i => func());
            var afterFailedTask = await Task.FromResult(Result.Fail<string>("broken")).OnSuccess(s => { called = true; return (Maybe<string>)s; });

            Assert.False(called);
            Assert.True(afterFailure.HasNoValue);
            Assert.True(afterFailedValue.HasNoValue);
            Assert.True(afterFailedTask.HasNoValue);
            // This call sets the flag, so it must come after the assertion at 404.
            Assert.Equal("x", (await Task.FromResult(Result.Ok()).OnSuccess(func)).Value);
        }
    }
}
