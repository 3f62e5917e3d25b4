/*
 * Runs a mailbox agent that owns a list of observers and a buffer of past values, and changes both
 * only by handling one message at a time. start creates the LinkedList and CircularBuffer as
 * locals and hands them to AgentStart, which the mailbox calls with its inbox. AgentLoop waits for
 * a message and passes it to MessageHandler, which updates the list or buffer and then calls the
 * same loop again for the next message. All access to the list and buffer happens inside this
 * message handling, so no separate lock is used. Error and completion messages notify the
 * observers and end the loop.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class BufferAgent {
  /// <summary>
  /// bufferSize goes unchanged to CircularBuffer. The agent starts at once with no cancellation
  /// token, so it keeps running until an Error or completion message ends its loop.
  /// </summary>
  internal static FSharpMailboxProcessor<message<a>> start<a>(int bufferSize) {
    var subscribers = new LinkedList<IObserver<a>>();
    var buffer = new CircularBuffer<a>(bufferSize);
    return FSharpMailboxProcessor<message<a>>.Start(
      new AgentStart<a>(subscribers, buffer), FSharpOption<System.Threading.CancellationToken>.None);
  }
  /// <summary>
  /// Adapts one observer to an F# function that returns unit, so buffer.Iter can push each stored
  /// value into it. Returning null is how F# represents unit.
  /// </summary>
  [Serializable]
  internal class ObserverOnNextFunc<a> : FSharpFunc<a, Unit> {
    public IObserver<a> observer;
    internal ObserverOnNextFunc(IObserver<a> observer) {
      this.observer = observer;
    }
    public override Unit Invoke(a arg00) {
      observer.OnNext(arg00);
      return null;
    }
  }
  /// <summary>
  /// Body of the For loop in the Next case. It delivers the value to one subscriber synchronously,
  /// then yields an empty async step so the loop moves on to the next observer.
  /// </summary>
  [Serializable]
  internal class ObserverOnNextAsync<a> : FSharpFunc<IObserver<a>, FSharpAsync<Unit>> {
    public FSharpAsyncBuilder Builder;
    public a value;
    internal ObserverOnNextAsync(FSharpAsyncBuilder b, a value) {
      Builder = b;
      this.value = value;
    }
    public override FSharpAsync<Unit> Invoke(IObserver<a> observer) {
      observer.OnNext(value);
      return Builder.Zero();
    }
  }
  /// <summary>
  /// Runs only after every current subscriber has received the value. It then stores the value and
  /// hands control back to the loop. A subscriber added by a later Add message gets this value
  /// through replay instead.
  /// </summary>
  [Serializable]
  internal class AddToBufferAndLoop<a> : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public CircularBuffer<a> buffer;
    public FSharpFunc<Unit, FSharpAsync<Unit>> loop;
    public FSharpAsyncBuilder Builder;
    public a value;
    internal AddToBufferAndLoop(CircularBuffer<a> buffer, FSharpFunc<Unit, FSharpAsync<Unit>> loop, FSharpAsyncBuilder b, a value) {
      this.buffer = buffer;
      this.loop = loop;
      Builder = b;
      this.value = value;
    }
    public override FSharpAsync<Unit> Invoke(Unit unitVar) {
      buffer.Add(value);
      return Builder.ReturnFrom<Unit>(loop.Invoke(null));
    }
  }
  internal class ObserverOnErrorAsync<a> : FSharpFunc<IObserver<a>, FSharpAsync<Unit>> {
    public FSharpAsyncBuilder Builder;
    public Exception Error;
    internal ObserverOnErrorAsync(FSharpAsyncBuilder b, Exception e) {
      Builder = b;
      Error = e;
    }
    public override FSharpAsync<Unit> Invoke(IObserver<a> observer) {
      observer.OnError(Error);
      return Builder.Zero();
    }
  }
  [Serializable]
  internal class ObserverOnCompletedAsync<a> : FSharpFunc<IObserver<a>, FSharpAsync<Unit>> {
    public FSharpAsyncBuilder Builder;
    internal ObserverOnCompletedAsync(FSharpAsyncBuilder b) {
      Builder = b;
    }
    public override FSharpAsync<Unit> Invoke(IObserver<a> observer) {
      observer.OnCompleted();
      return Builder.Zero();
    }
  }
  /// <summary>
  /// Finds the message case by type test. Remove, Next and Add end by calling loop, so the agent
  /// keeps receiving. Error, and any other case, only notify the observers and return, after which
  /// no further message is processed.
  /// </summary>
  internal class MessageHandler<a> : FSharpFunc<message<a>, FSharpAsync<Unit>> {
    public LinkedList<IObserver<a>> subscribers;
    public CircularBuffer<a> buffer;
    public FSharpFunc<Unit, FSharpAsync<Unit>> loop;
    public FSharpAsyncBuilder Builder;
    internal MessageHandler(LinkedList<IObserver<a>> subscribers, CircularBuffer<a> buffer, FSharpFunc<Unit, FSharpAsync<Unit>> loop, FSharpAsyncBuilder b) {
      this.subscribers = subscribers;
      this.buffer = buffer;
      this.loop = loop;
      Builder = b;
    }
    public override FSharpAsync<Unit> Invoke(message<a> msg) {
      var remove = msg as message<a>.Remove;
      if (remove != null) {
        var item = remove.item;
        // LinkedList.Remove deletes the first matching node and returns false if the observer is
        // absent. A Remove for an observer that was never added, or was already removed, therefore
        // changes nothing.
        subscribers.Remove(item);
        return Builder.ReturnFrom<Unit>(loop.Invoke(null));
      }
      var next = msg as message<a>.Next;
      if (next != null) {
        var item = next.item;
        // Combine runs the OnNext pass first, and Delay keeps AddToBufferAndLoop from running
        // until that pass ends. Example: with subscribers A then B and value 5, A receives 5, then
        // B receives 5, then 5 is buffered and the next message is awaited.
        return Builder.Combine<Unit>(Builder.For<IObserver<a>>(subscribers,
          new ObserverOnNextAsync<a>(Builder, item)),
            Builder.Delay<Unit>(new AddToBufferAndLoop<a>(buffer, loop, Builder, item)));
      }
      var error = msg as message<a>.Error;
      if (error != null) {
        var item = error.item;
        return Builder.For<IObserver<a>>(subscribers,
          new ObserverOnErrorAsync<a>(Builder, item));
      }
      var add = msg as message<a>.Add;
      if (add != null) {
        var item = add.item;
        // Appending keeps the list in subscription order. Replay runs inside this handler, so no
        // Next can come in between, and the new observer sees every buffered value before any
        // newer one.
        subscribers.AddLast(item);
        buffer.Iter(new ObserverOnNextFunc<a>(item));
        return Builder.ReturnFrom<Unit>(loop.Invoke(null));
      }
      // Reached for any case not matched above. It completes every subscriber and, like Error,
      // does not call the loop again.
      return Builder.For<IObserver<a>>(subscribers,
        new ObserverOnCompletedAsync<a>(Builder));
    }
  }
  /// <summary>
  /// One turn of the loop: it waits with no timeout for the next message and binds it to a
  /// MessageHandler that carries the same loop, so each handled message sets up the next receive.
  /// </summary>
  internal class ReceiveLoop<a> : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public LinkedList<IObserver<a>> subscribers;
    public CircularBuffer<a> buffer;
    public FSharpMailboxProcessor<message<a>> inbox;
    public FSharpFunc<Unit, FSharpAsync<Unit>> loop;
    public FSharpAsyncBuilder Builder;
    internal ReceiveLoop(LinkedList<IObserver<a>> subscribers, CircularBuffer<a> buffer, FSharpMailboxProcessor<message<a>> inbox, FSharpFunc<Unit, FSharpAsync<Unit>> loop, FSharpAsyncBuilder b) {
      this.subscribers = subscribers;
      this.buffer = buffer;
      this.inbox = inbox;
      this.loop = loop;
      Builder = b;
    }
    public override FSharpAsync<Unit> Invoke(Unit unitVar) {
      return Builder.Bind<message<a>, Unit>(inbox.Receive(FSharpOption<int>.None),
        new MessageHandler<a>(subscribers, buffer, loop, Builder));
    }
  }
  internal class AgentLoop<a> : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public LinkedList<IObserver<a>> subscribers;
    public CircularBuffer<a> buffer;
    public FSharpMailboxProcessor<message<a>> inbox;

    internal AgentLoop(LinkedList<IObserver<a>> subscribers, CircularBuffer<a> buffer, FSharpMailboxProcessor<message<a>> inbox) {
      this.subscribers = subscribers;
      this.buffer = buffer;
      this.inbox = inbox;
    }
    public override FSharpAsync<Unit> Invoke(Unit unitVar0) {
      // Passing this as the loop lets MessageHandler restart the cycle through the same AgentLoop.
      // Delay defers the Receive until the async is actually run.
      var b = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return b.Delay<Unit>(new ReceiveLoop<a>(subscribers, buffer, inbox, this, b));
    }
  }
  internal class AgentStart<a> : FSharpFunc<FSharpMailboxProcessor<message<a>>, FSharpAsync<Unit>> {
    public LinkedList<IObserver<a>> subscribers;
    public CircularBuffer<a> buffer;
    internal AgentStart(LinkedList<IObserver<a>> subscribers, CircularBuffer<a> buffer) {
      this.subscribers = subscribers;
      this.buffer = buffer;
    }
    public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<message<a>> inbox) {
      // The mailbox calls this once with its own inbox. It is where the inbox is paired with the
      // shared list and buffer.
      FSharpFunc<Unit, FSharpAsync<Unit>> loop = new AgentLoop<a>(subscribers, buffer, inbox);
      return loop.Invoke(null);
    }
  }
}
