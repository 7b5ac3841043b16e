using System;
using System.Threading;

namespace Telrira.Threading
{
    /// <summary>
    /// Runs one action on its own foreground thread, so a program ends when its workers end.
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Reset between AbortWait and AbortSet; every Abort waits for it to be set.
        /// </summary>
        private static ManualResetEvent _abortEvent = new ManualResetEvent(true);

        private Thread _thread;
        private object _locker = new object();
        private bool _isEnded;
        private Action _finalizeAction;

        internal Worker(Action action)
        {
            _thread = new Thread(() => run(action));
            _thread.Start();
        }

        private void run(Action action)
        {
            try
            {
                action();
            }
            catch (ThreadInterruptedException)
            {
                // Abort ends the action at its next sleep, wait or join.
            }
            finally
            {
                Action finalizeAction = end();
                if (finalizeAction != null) finalizeAction();
            }
        }

        private Action end()
        {
            try
            {
                lock (_locker)
                {
                    _isEnded = true;
                    return _finalizeAction;
                }
            }
            catch (ThreadInterruptedException)
            {
                // An Abort came as the action returned and interrupted the wait for the lock.
                return end();
            }
        }

        /// <summary>
        /// .NET has no Thread.Abort, so the worker's thread is interrupted: the action ends at its
        /// next sleep, wait or join.
        /// </summary>
        public void Abort()
        {
            _abortEvent.WaitOne();
            lock (_locker)
            {
                if (!_isEnded) _thread.Interrupt();
            }
        }

        /// <summary>
        /// The action runs on the worker's thread when the worker's action ends. Returns false,
        /// and registers nothing, when the worker has already ended.
        /// </summary>
        public bool RegisterFinalizeAction(Action action)
        {
            lock (_locker)
            {
                if (_isEnded) return false;
                _finalizeAction += action;
                return true;
            }
        }

        public static void AbortWait()
        {
            _abortEvent.Reset();
        }

        public static void AbortSet()
        {
            _abortEvent.Set();
        }
    }
}
