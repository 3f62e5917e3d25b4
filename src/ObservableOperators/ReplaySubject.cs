using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace ObservableOperators {
  /// <summary>
  /// A subject whose agent replays the last bufferSize values to each new subscriber, then
  /// passes on the live ones. Every call only posts a message to the agent.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class ReplaySubject<T> : IObserver<T>, IObservable<T> {
    internal FSharpMailboxProcessor<message<T>> agent;
    public ReplaySubject(int bufferSize) {
      agent = BufferAgent.start<T>(bufferSize);
    }
    public void OnNext(T value) {
      agent.Post(message<T>.NewNext(value));
    }
    public void OnError(Exception error) {
      agent.Post(message<T>.NewError(error));
    }
    public void OnCompleted() {
      agent.Post(message<T>.Completed);
    }
    public IDisposable Subscribe(IObserver<T> observer) {
      agent.Post(message<T>.NewAdd(observer));
      return new ReplaySubjectSubscriptions.ReplaySubscription<T> { subject = this, observer = observer };
    }
  }
}
