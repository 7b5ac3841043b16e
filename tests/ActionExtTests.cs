/*
 * Checks the Worker extensions of ActionExt. Each test starts workers, waits for them through a
 * finalize action rather than joining a thread, and then asserts on what the actions recorded.
 * AbortWaitTests is in the Serial collection because AbortWait holds back every Abort in the
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Telrira.Threading;
using Xunit;

namespace Telrira.Tests
{
    public class ActionExtTests
    {
        /// <summary>
        /// Waits for the worker to end; false when it has not ended within five seconds.
        /// </summary>
        static bool ended(Worker worker)
        {
            var signal = new ManualResetEventSlim();
            // RegisterFinalizeAction fails only once the worker has ended, so a false return
            // leaves nothing to wait for; otherwise the signal is set on the worker's thread after
            // its action returns.
            return !worker.RegisterFinalizeAction(() => signal.Set()) || signal.Wait(5000);
        }

        [Fact]
        public void Run_runs_the_action_on_another_thread()
        {
            var threadId = Environment.CurrentManagedThreadId;
            Action action = () => threadId = Environment.CurrentManagedThreadId;
            Assert.True(ended(action.Run()));
            Assert.NotEqual(Environment.CurrentManagedThreadId, threadId);
        }

        [Fact]
        public void Abort_ends_the_action_at_its_sleep()
        {
            var reached = false;
            Action action = () => { Thread.Sleep(10000); reached = true; };
            var worker = action.Run();
            // Abort may come before the thread reaches its sleep; Thread.Interrupt then takes
            // effect as soon as the sleep begins, so the action still ends without setting
            // reached.
            worker.Abort();
            Assert.True(ended(worker));
            Assert.False(reached);
        }

        [Fact]
        public void Delay_runs_after_the_delay_and_not_when_aborted()
        {
            var order = new ConcurrentQueue<string>();
            Action delayed = () => order.Enqueue("delayed");
            var worker = delayed.Delay(200);
            // The caller enqueues well inside the 200 ms delay, so its entry comes first.
            order.Enqueue("caller");
            Assert.True(ended(worker));
            Assert.Equal(new[] { "caller", "delayed" }, order);

            var aborted = delayed.Delay(200);
            // The interrupt lands in the delay's sleep, so the action is never invoked and the
            // count stays at two.
            aborted.Abort();
            Assert.True(ended(aborted));
            Assert.Equal(2, order.Count);
        }

        [Fact]
        public void Periodical_repeats_until_aborted()
        {
            var runs = 0;
            Action action = () => Interlocked.Increment(ref runs);
            var worker = action.Periodical(20);
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref runs) >= 2, 5000));
            worker.Abort();
            Assert.True(ended(worker));
            var afterAbort = Volatile.Read(ref runs);
            // 100 ms spans five 20 ms intervals, so any run still going after the abort would
            // raise the count.
            Thread.Sleep(100);
            Assert.Equal(afterAbort, Volatile.Read(ref runs));
        }

        [Fact]
        public void Timeout_lets_a_short_action_finish_and_cuts_a_long_one()
        {
            bool finished = false, reached = false;
            Action shortAction = () => { Thread.Sleep(20); finished = true; };
            Action longAction = () => { Thread.Sleep(10000); reached = true; };
            var shortWorker = shortAction.Timeout(2000);
            // The short action ends after 20 ms, long before its 2000 ms timer, whose worker is
            // then aborted by the finalize action; the long action is interrupted at 100 ms.
            var longWorker = longAction.Timeout(100);
            Assert.True(ended(shortWorker));
            Assert.True(ended(longWorker));
            Assert.True(finished);
            Assert.False(reached);
        }

        [Fact]
        public void Pass_and_Create_hand_on_their_arguments()
        {
            string got = null;
            Action<int, string> pair = (number, text) => got = number + text;
            pair.Pass(1, "a").Invoke();
            Assert.Equal("1a", got);

            // Both anonymous objects have the same property names, types and order, so they share
            // one type and Pass accepts the second one for the T that the prototype fixed.
            var person = ActionExt.Create(new { Name = string.Empty, Age = 0 }, p => got = p.Name + p.Age);
            person.Pass(new { Name = "John", Age = 20 }).Invoke();
            Assert.Equal("John20", got);
        }

        [Fact]
        public void When_takes_each_branch()
        {
            string got = null;
            Action<int> otherwise = i => got = "otherwise " + i;
            var action = otherwise.When(i => i == 0, i => got = "when " + i);
            action(0);
            Assert.Equal("when 0", got);
            action(1);
            Assert.Equal("otherwise 1", got);
        }

        [Fact]
        public void RegisterFinalizeAction_runs_after_the_end_and_refuses_once_ended()
        {
            var order = new ConcurrentQueue<string>();
            // The 50 ms sleep gives the calling thread time to register before the action ends.
            Action action = () => { Thread.Sleep(50); order.Enqueue("action"); };
            var worker = action.Run();
            Assert.True(worker.RegisterFinalizeAction(() => order.Enqueue("finalize")));
            Assert.True(ended(worker));
            Assert.Equal(new[] { "action", "finalize" }, order);
            Assert.False(worker.RegisterFinalizeAction(() => order.Enqueue("late")));
        }
    }

    [Collection("Serial")]
    public class AbortWaitTests
    {
        [Fact]
        public void Abort_between_AbortWait_and_AbortSet_waits_for_AbortSet()
        {
            Action sleep = () => Thread.Sleep(10000);
            var worker = sleep.Run();
            var ended = new ManualResetEventSlim();
            worker.RegisterFinalizeAction(() => ended.Set());
            Worker.AbortWait();
            try
            {
                Action abort = worker.Abort;
                // Abort blocks on the static event until AbortSet, so it runs on its own worker
                // and leaves the test thread free to assert.
                abort.Run();
                Assert.False(ended.Wait(200));
            }
            finally
            {
                // Set in finally so that a failed assertion does not leave every later Abort
                // blocked.
                Worker.AbortSet();
            }
            Assert.True(ended.Wait(5000));
        }
    }
}
