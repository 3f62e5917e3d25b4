/*
 * Records an observer's calls so a test thread can wait for them. The values list is locked
 * because OnNext may run on another thread. OnError or OnCompleted sets ended, and both waits fail
 * through Assert after Timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace ObservableOperators.Tests {
  /// <summary>
  /// Records what an observer receives, from any thread, and waits for it with a timeout.
  /// </summary>
  internal class Recorder<T> : IObserver<T> {
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    public List<T> values = new List<T>();
    public Exception error;
    public bool completed;
    public ManualResetEventSlim ended = new ManualResetEventSlim();
    public void OnNext(T value) {
      lock (values) {
        values.Add(value);
      }
    }
    public void OnError(Exception error) {
      this.error = error;
      ended.Set();
    }
    public void OnCompleted() {
      completed = true;
      ended.Set();
    }
    /// <summary>
    /// Copies the list under the lock so the caller can read or sort the copy while more values
    /// arrive.
    /// </summary>
    public List<T> Values() {
      lock (values) {
        return new List<T>(values);
      }
    }
    public List<T> WaitForEnd() {
      Assert.True(ended.Wait(Timeout), "the observer was not ended in time");
      return Values();
    }
    public List<T> WaitForCount(int count) {
      // Polls until at least count values have arrived and returns all of them, which may be more
      // than count.
      Assert.True(SpinWait.SpinUntil(() => Values().Count >= count, Timeout), "the values did not arrive in time");
      return Values();
    }
  }
}
