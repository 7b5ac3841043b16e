/*
 * Checks that a Future returns its func's result or rethrows the func's exception from Value. It
 * also checks that a Yield hands a producer worker's items to a consuming enumeration in order,
 * ends that enumeration on Complete and rethrows an exception given to Throw.
 */
using System;
using System.Linq;
using Telrira.Threading;
using Xunit;

namespace Telrira.Tests
{
    public class FutureYieldTests
    {
        [Fact]
        public void Future_gives_the_result_or_throws_the_exception()
        {
            Func<int, int, int> add = (a, b) => a + b;
            // Value blocks until the worker has run the func, here 2 + 3.
            Assert.Equal(5, add.Pass(2, 3).Get().Value);

            Func<int> fail = () => throw new InvalidOperationException("failed");
            var future = fail.Get();
            // The exception object itself is rethrown, so its message survives.
            Assert.Equal("failed", Assert.Throws<InvalidOperationException>(() => future.Value).Message);
        }

        [Fact]
        public void Yield_hands_every_item_in_order_and_is_disposed_when_the_foreach_ends()
        {
            var yield = new Yield<int>();
            var onDispose = false;
            yield.OnDispose += () => onDispose = true;
            Action produce = () =>
            {
                for (int i = 0; i < 1000; i++)
                    yield.Return(i);
                yield.Complete();
            };
            produce.Run();
            Assert.Equal(Enumerable.Range(0, 1000), yield.ToList());
            // Reaching the end of the items disposes the yield and raises OnDispose.
            Assert.True(yield.IsDisposed);
            Assert.True(onDispose);
        }

        [Fact]
        public void Yield_throws_the_producers_exception_in_the_foreach()
        {
            var yield = new Yield<int>();
            Action produce = () =>
            {
                yield.Return(1);
                yield.Throw(new InvalidOperationException());
            };
            produce.Run();
            Assert.Throws<InvalidOperationException>(() => yield.ToList());

            // An item returned after Throw, before the consumer swaps queues.
            var thrown = new Yield<int>();
            // All three calls finish before enumeration starts, and the test expects the exception
            // to win over the later item and Complete.
            thrown.Throw(new InvalidOperationException());
            thrown.Return(1);
            thrown.Complete();
            Assert.Throws<InvalidOperationException>(() => thrown.ToList());
        }
    }
}
