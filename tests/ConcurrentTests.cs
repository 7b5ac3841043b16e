/*
 * Drives the ForEach of AsConcurrent by presetting Concurrent.counter, which forces the items
 * either onto other threads or onto the calling thread. It also checks that a ContinueWith chain
 * reaches both enumeration and ForEach. The tests run in the Serial collection and reset the
 * counter in finally, because the counter is shared static state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telrira.Threading;
using Xunit;

namespace Telrira.Tests
{
    [Collection("Serial")]
    public class ConcurrentTests
    {
        [Fact]
        public void ForEach_with_free_slots_hands_each_item_once_to_other_threads()
        {
            // With two slots free, the test expects the items to be handed to other threads.
            Concurrent.counter = Concurrent.maxCount - 2;
            try
            {
                var before = Concurrent.counter;
                var handled = new ConcurrentBag<(int Item, int ThreadId)>();
                Enumerable.Range(0, 100).AsConcurrent()
                    .ForEach(i => { Thread.Sleep(1); handled.Add((i, Environment.CurrentManagedThreadId)); });
                // ForEach may return before its batches end, so the test waits until they have
                // given back their slots before it reads handled.
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref Concurrent.counter) == before, 5000));
                Assert.Equal(Enumerable.Range(0, 100), handled.Select(h => h.Item).OrderBy(i => i));
                Assert.DoesNotContain(handled, h => h.ThreadId == Environment.CurrentManagedThreadId);
            }
            finally
            {
                Concurrent.counter = 0;
            }
        }

        [Fact]
        public void ForEach_with_one_free_slot_runs_on_the_calling_thread()
        {
            // With one slot free, the items stay on the calling thread, so a plain List and the
            // original order can be checked.
            Concurrent.counter = Concurrent.maxCount - 1;
            try
            {
                var handled = new List<(int Item, int ThreadId)>();
                Enumerable.Range(0, 10).AsConcurrent()
                    .ForEach(i => handled.Add((i, Environment.CurrentManagedThreadId)));
                Assert.Equal(Enumerable.Range(0, 10), handled.Select(h => h.Item));
                Assert.All(handled, h => Assert.Equal(Environment.CurrentManagedThreadId, h.ThreadId));
            }
            finally
            {
                Concurrent.counter = 0;
            }
        }

        [Fact]
        public void ContinueWith_transforms_the_items_for_ForEach_and_foreach()
        {
            var concurrent = new[] { 1, 2, 3 }.AsConcurrent()
                .ContinueWith(s => s.Select(i => i * 10))
                .ContinueWith(s => s.Select(i => i + 1));
            Assert.Equal(new[] { 11, 21, 31 }, concurrent.ToList());

            var handled = new ConcurrentBag<int>();
            concurrent.ForEach(handled.Add);
            // Waits for any batches to give their slots back before it reads the bag.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref Concurrent.counter) == 0, 5000));
            Assert.Equal(new[] { 11, 21, 31 }, handled.OrderBy(i => i));
        }
    }
}
