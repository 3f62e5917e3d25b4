/*
 * Tests ReplaySubject through Recorder: replay to late subscribers across a wrapped buffer, a
 * buffer of 0, ending by error or completion, and disposal. Each call posts a message to the
 * agent, and the expectations assume the messages are handled in the order they were posted.
 */
using System;
using Xunit;

namespace ObservableOperators.Tests {
  public class ReplaySubjectTests {
    [Fact]
    public void PublishesToCurrentSubscribersAndReplaysTheLastValuesToLaterOnes() {
      var subject = new ReplaySubject<int>(3);
      var early = new Recorder<int>();
      var beforeFull = new Recorder<int>();
      var afterWrap = new Recorder<int>();
      subject.Subscribe(early);
      subject.OnNext(1);
      subject.OnNext(2);
      subject.Subscribe(beforeFull);
      subject.OnNext(3);
      subject.OnNext(4);
      subject.OnNext(5);
      subject.Subscribe(afterWrap);
      subject.OnNext(6);
      subject.OnCompleted();
      Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, early.WaitForEnd());
      // beforeFull subscribes after 1 and 2, which are still buffered, so it also sees all six.
      Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, beforeFull.WaitForEnd());
      // Worked case: the buffer of 3 holds 1, 2 and 3. Then 4 overwrites 1 and 5 overwrites 2, so
      // afterWrap gets 3, 4 and 5 replayed, then the live 6.
      Assert.Equal(new[] { 3, 4, 5, 6 }, afterWrap.WaitForEnd());
    }

    [Fact]
    public void ReplaysNothingWithBufferSizeZero() {
      var subject = new ReplaySubject<int>(0);
      subject.OnNext(1);
      var late = new Recorder<int>();
      subject.Subscribe(late);
      subject.OnNext(2);
      subject.OnCompleted();
      // With size 0, CircularBuffer.Add returns at once, so only the live 2 reaches the late
      // subscriber.
      Assert.Equal(new[] { 2 }, late.WaitForEnd());
    }

    [Fact]
    public void EndsEverySubscriberWithTheErrorOrCompletion() {
      var failing = new ReplaySubject<int>(1);
      var completing = new ReplaySubject<int>(1);
      var error = new InvalidOperationException("broken");
      var failed = new[] { new Recorder<int>(), new Recorder<int>() };
      var completed = new[] { new Recorder<int>(), new Recorder<int>() };
      foreach (var observer in failed) {
        failing.Subscribe(observer);
      }
      foreach (var observer in completed) {
        completing.Subscribe(observer);
      }
      failing.OnError(error);
      completing.OnCompleted();
      foreach (var observer in failed) {
        observer.WaitForEnd();
        Assert.Same(error, observer.error);
        Assert.False(observer.completed);
      }
      foreach (var observer in completed) {
        observer.WaitForEnd();
        Assert.True(observer.completed);
        Assert.Null(observer.error);
      }
    }

    [Fact]
    public void DisposingStopsDeliveryToThatObserverOnly() {
      var subject = new ReplaySubject<int>(2);
      var gone = new Recorder<int>();
      var staying = new Recorder<int>();
      var subscription = subject.Subscribe(gone);
      subject.Subscribe(staying);
      subject.OnNext(1);
      subscription.Dispose();
      // A second Dispose is expected to change nothing for either observer.
      subscription.Dispose();
      subject.OnNext(2);
      subject.OnCompleted();
      Assert.Equal(new[] { 1, 2 }, staying.WaitForEnd());
      // gone is never expected to end, so it is read once staying has ended and the later messages
      // have been handled.
      Assert.Equal(new[] { 1 }, gone.Values());
      Assert.False(gone.completed);
    }
  }
}
