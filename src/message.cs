/*
 * Defines the messages posted to a ReplaySubject's agent: an observer added or removed, a value,
 * an error, or completion. Each factory wraps its argument in its own nested subclass, so the case
 * is told by the runtime type.
 */
using System;
using Microsoft.FSharp.Core;

/// <summary>
/// The agent's messages. Add, Remove, Next and Error carry their value in item; the plain
/// Completed value is the completion case.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
internal class message<T> {
  /// <summary>
  /// Completion carries no data, so one shared base-class instance serves every post and is an
  /// instance of none of the four subclasses.
  /// </summary>
  public static readonly message<T> Completed = new message<T>();
  public static message<T> NewAdd(IObserver<T> item) {
    return new Add(item);
  }
  public static message<T> NewRemove(IObserver<T> item) {
    return new Remove(item);
  }
  public static message<T> NewNext(T item) {
    return new Next(item);
  }
  public static message<T> NewError(Exception item) {
    return new Error(item);
  }
  [Serializable]
  internal class Add : message<T> {
    public IObserver<T> item;
    internal Add(IObserver<T> item) {
      this.item = item;
    }
  }
  [Serializable]
  internal class Remove : message<T> {
    public IObserver<T> item;
    internal Remove(IObserver<T> item) {
      this.item = item;
    }
  }
  [Serializable]
  internal class Next : message<T> {
    public T item;
    internal Next(T item) {
      this.item = item;
    }
  }
  [Serializable]
  internal class Error : message<T> {
    public Exception item;
    internal Error(Exception item) {
      this.item = item;
    }
  }
}
