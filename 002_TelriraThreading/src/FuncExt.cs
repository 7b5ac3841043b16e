/*
 * Extension methods bind one to four arguments to a function, giving a parameterless
 * Func<TResult>, and hand a parameterless Func to a new Future<T>, so Pass(...).Get() chains them.
 */
using System;

namespace Telrira.Threading
{
    public static class FuncExt
    {
        public static Func<TResult> Pass<T, TResult>(this Func<T, TResult> func, T arg)
        {
            // The closure captures func and arg; func does not run here but anew on every call of
            // the returned delegate.
            return delegate
            {
                return func.Invoke(arg);
            };
        }

        public static Func<TResult> Pass<T1, T2, TResult>(this Func<T1, T2, TResult> func, T1 arg1, T2 arg2)
        {
            return delegate
            {
                return func.Invoke(arg1, arg2);
            };
        }

        public static Func<TResult> Pass<T1, T2, T3, TResult>(this Func<T1, T2, T3, TResult> func, T1 arg1, T2 arg2, T3 arg3)
        {
            return delegate
            {
                return func.Invoke(arg1, arg2, arg3);
            };
        }

        public static Func<TResult> Pass<T1, T2, T3, T4, TResult>(this Func<T1, T2, T3, T4, TResult> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return delegate
            {
                return func.Invoke(arg1, arg2, arg3, arg4);
            };
        }

        /// <summary>
        /// Each call builds a separate Future&lt;T&gt; around func.
        /// </summary>
        public static Future<T> Get<T>(this Func<T> func)
        {
            return new Future<T>(func);
        }
    }
}
