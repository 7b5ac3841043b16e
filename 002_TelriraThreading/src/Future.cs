using System;
using System.Threading;

namespace Telrira.Threading
{
    /// <summary>
    /// Starts the func at once on a Worker; Value waits for it to end.
    /// </summary>
    public class Future<T>
    {
        private ManualResetEvent _ended = new ManualResetEvent(false);
        private T _value;
        private Exception _exception;

        public Future(Func<T> func)
        {
            Action run = delegate
            {
                try
                {
                    _value = func.Invoke();
                }
                catch (Exception exception)
                {
                    _exception = exception;
                }
                finally
                {
                    _ended.Set();
                }
            };
            run.Run();
        }

        /// <summary>
        /// The func's result, or the exception that the func threw.
        /// </summary>
        public T Value
        {
            get
            {
                _ended.WaitOne();
                if (_exception != null)
                    throw _exception;
                return _value;
            }
        }
    }
}
