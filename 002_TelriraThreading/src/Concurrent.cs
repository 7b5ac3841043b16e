#region

using System;
using System.Collections.Generic;

#endregion

namespace Telrira.Threading {
  public static class Concurrent {

    /// <summary>
    /// Slots that running batches hold.
    /// </summary>
    internal static int counter;

    internal static int maxCount = Environment.ProcessorCount;

    public static IConcurrent<T> AsConcurrent<T>(this IEnumerable<T> source) {
      return new identityConcurrent<T>(source);
    }

    internal static void forEach<T>(IEnumerable<T> source, Action<T> action) {
      foreach (var item in source) {
        action(item);
      }
    }

    /// <summary>
    /// At most count non-empty parts, next to each other, that hold every item once and in order.
    /// </summary>
    internal static List<List<T>> partition<T>(IEnumerable<T> source, int count) {
      var items = new List<T>(source);
      var size = (items.Count + count - 1) / count;
      var parts = new List<List<T>>();
      for (int i = 0; i < items.Count; i += size) {
        parts.Add(items.GetRange(i, Math.Min(size, items.Count - i)));
      }
      return parts;
    }
  }
}
