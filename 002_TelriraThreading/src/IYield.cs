using System;

namespace Telrira.Threading
{
    /// <summary>
    /// The members of Yield&lt;T&gt; that do not name T.
    /// </summary>
    public interface IYield
    {
        void Throw(Exception exception);

        void Complete();

        bool IsDisposed { get; }

        event Action OnDispose;
    }
}
