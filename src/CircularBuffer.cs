using System;
using Microsoft.FSharp.Core;

/// <summary>
/// Keeps the last bufferSize values added, overwriting the oldest. A size of 0 keeps nothing.
/// </summary>
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal class CircularBuffer<T> {
  public T[] items;
  public int start;
  public int count;
  internal CircularBuffer(int bufferSize) {
    items = new T[bufferSize];
  }
  public void Add(T value) {
    if (items.Length == 0) {
      return;
    }
    items[(start + count) % items.Length] = value;
    if (count < items.Length) {
      count++;
    } else {
      start = (start + 1) % items.Length;
    }
  }
  /// <summary>
  /// Calls f on each kept value, oldest first.
  /// </summary>
  public void Iter(FSharpFunc<T, Unit> f) {
    for (var i = 0; i < count; i++) {
      f.Invoke(items[(start + i) % items.Length]);
    }
  }
}
