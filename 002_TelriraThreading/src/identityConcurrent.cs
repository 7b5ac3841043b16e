/*
 * Wraps a sequence as an IConcurrent that enumerates the source directly. ForEach spreads the
 * action over worker batches when the shared Concurrent.counter leaves enough free slots,
 * reserving one slot per batch and giving it back through each batch's finalize action.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

#endregion

namespace Telrira.Threading {
  [Serializable]
  internal struct identityConcurrent<T> : IConcurrent<T> {

    IEnumerable<T> _source;

    public identityConcurrent(IEnumerable<T> source) {
      _source = source;
    }

    public IConcurrent<TNext> ContinueWith<TNext>(Func<IEnumerable<T>, IEnumerable<TNext>> func) {
      return new selectConcurrent<T, TNext>(_source, func);
    }
    public IEnumerator<T> GetEnumerator() {
      return _source.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    static Action releaseSlot = () => Interlocked.Decrement(ref Concurrent.counter);

    public void ForEach(Action<T> action) {
      // Free slots are maxCount minus slots in use, e.g. 8 − 3 = 5. At 1 or fewer,
      // Concurrent.forEach runs on the calling thread.
      int remain = Concurrent.maxCount - Thread.VolatileRead(ref Concurrent.counter);
      if (remain <= 1) {
        Concurrent.forEach(_source, action);
      } else {
        var batches = Concurrent.partition(_source, remain);
        Worker.AbortWait();
        // Slots are reserved before workers start, so a concurrent ForEach already sees fewer
        // free; each batch gives one back via releaseSlot.
        Interlocked.Add(ref Concurrent.counter, batches.Count);
        var forEach = new Action<IEnumerable<T>, Action<T>>(Concurrent.forEach);
        foreach (var batch in batches) {
          // If registering the finalize action fails, that batch's slot is released at once so the
          // counter is not left raised.
          if (!forEach.Pass(batch, action).Run().RegisterFinalizeAction(releaseSlot)) releaseSlot();
        }
        Worker.AbortSet();
      }
    }
  }
}
