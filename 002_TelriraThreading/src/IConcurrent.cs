/*
 * An enumerable that ContinueWith maps as a whole and ForEach feeds, item by item, to an action.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Telrira.Threading {
  public interface IConcurrent<T> : IEnumerable<T> {

    IConcurrent<TNext> ContinueWith<TNext>(Func<IEnumerable<T>, IEnumerable<TNext>> func);

    void ForEach(Action<T> action);
  }
}
