/*
 * Checks that ExceptionData copies an exception's full type name, message and inner exception
 * chain, and leaves all three null when given no exception.
 */
using System;
using Xunit;

namespace ObjectPresentation.Tests
{
    /// <summary>
    /// The exception that a failed invocation shows, as MethodPresenter hands it to its output value.
    /// </summary>
    public class ExceptionDataTests
    {
        [Fact]
        public void KeepsTheTypeMessageAndInnerExceptionChain()
        {
            // Two levels of nesting, so the chain is followed one step down.
            var data = new ExceptionData(new InvalidOperationException("outer", new ArgumentException("inner")));

            Assert.Equal("System.InvalidOperationException", data.ExceptionType);
            Assert.Equal("outer", data.ExceptionMessage);
            Assert.Equal("System.ArgumentException", data.InnerException.ExceptionType);
            Assert.Equal("inner", data.InnerException.ExceptionMessage);
            // The chain stops at the innermost exception, whose own inner exception is null.
            Assert.Null(data.InnerException.InnerException);
        }

        [Fact]
        public void LeavesEverythingEmptyForNoException()
        {
            var data = new ExceptionData(null);

            Assert.Null(data.ExceptionType);
            Assert.Null(data.ExceptionMessage);
            Assert.Null(data.InnerException);
        }
    }
}
