using System;
using System.Threading;

namespace Telrira.Threading
{
    public static class ActionExt
    {
        public static Worker Run(this Action action)
        {
            return new Worker(action);
        }

        /// <summary>
        /// Aborting the worker during the delay means the action never runs.
        /// </summary>
        public static Worker Delay(this Action action, int milliseconds)
        {
            return Run(delegate
            {
                Thread.Sleep(milliseconds);
                action.Invoke();
            });
        }

        /// <summary>
        /// Runs the action at once and then again each interval, until the worker is aborted.
        /// </summary>
        public static Worker Periodical(this Action action, int milliseconds)
        {
            return Run(delegate
            {
                while (true)
                {
                    action.Invoke();
                    Thread.Sleep(milliseconds);
                }
            });
        }

        public static Worker Timeout(this Action action, int milliseconds)
        {
            var worker = action.Run();
            Action abort = worker.Abort;
            // The timer is aborted too once the action ends, so it keeps no program waiting.
            worker.RegisterFinalizeAction(abort.Delay(milliseconds).Abort);
            return worker;
        }

        public static Action Pass<T>(this Action<T> action, T arg)
        {
            return delegate
            {
                action.Invoke(arg);
            };
        }

        public static Action Pass<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            return delegate
            {
                action.Invoke(arg1, arg2);
            };
        }

        /// <summary>
        /// The prototype only fixes T, so that an anonymous type can be used.
        /// </summary>
        public static Action<T> Create<T>(T prototype, Action<T> action)
        {
            return action;
        }

        public static Action<T> When<T>(this Action<T> action, Func<T, bool> predicate, Action<T> whenTrue)
        {
            return delegate(T arg)
            {
                if (predicate.Invoke(arg))
                    whenTrue.Invoke(arg);
                else
                    action.Invoke(arg);
            };
        }
    }
}
