/*
 * Keeps a source and one function from the whole source sequence to a new sequence, and
 * ContinueWith composes the next function after it. No function runs until enumeration or ForEach,
 * and each enumeration applies the whole chain to the source again.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace Telrira.Threading {
  [Serializable]
  internal struct selectConcurrent<T, TNext> : IConcurrent<TNext> {

    IEnumerable<T> _source;
    Func<IEnumerable<T>, IEnumerable<TNext>> _func;

    public selectConcurrent(IEnumerable<T> source, Func<IEnumerable<T>, IEnumerable<TNext>> func) {
      _source = source;
      _func = func;
    }

    public IConcurrent<TAfter> ContinueWith<TAfter>(Func<IEnumerable<TNext>, IEnumerable<TAfter>> func) {
      // A lambda in a struct cannot capture this, so the field is copied to a local first.
      var first = _func;
      return new selectConcurrent<T, TAfter>(_source, source => func(first(source)));
    }

    public IEnumerator<TNext> GetEnumerator() {
      return _func(_source).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    public void ForEach(Action<TNext> action) {
      new identityConcurrent<TNext>(_func(_source)).ForEach(action);
    }
  }
}
