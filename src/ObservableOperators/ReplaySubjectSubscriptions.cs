/*
 * Unsubscribes an observer from a replay subject by posting a Remove message to the subject's
 * agent, which drops the observer when it handles that message.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace ObservableOperators {
  internal static class ReplaySubjectSubscriptions {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ReplaySubscription<T> : IDisposable {
      public ReplaySubject<T> subject;
      public IObserver<T> observer;
      public void Dispose() {
        subject.agent.Post(message<T>.NewRemove(observer));
      }
    }
  }
}
