/*
 * Checks the query operators on ReplaySubject sources with a buffer of 0, so nothing is replayed
 * and only values posted after subscribing count. Output goes through the subject's agent, so each
 * test waits on a Recorder for a count or for the end instead of reading at once.
 */
using System;
using System.Linq;
using Xunit;

namespace ObservableOperators.Tests {
  public class ObservableExtensionsTests {
    [Fact]
    public void SubscribeHandsEachValueToTheAction() {
      var subject = new ReplaySubject<int>(0);
      var received = new Recorder<int>();
      subject.Subscribe(value => received.OnNext(value));
      subject.OnNext(1);
      subject.OnNext(2);
      Assert.Equal(new[] { 1, 2 }, received.WaitForCount(2));
    }

    [Fact]
    public void WherePassesOnOnlyTheAcceptedValues() {
      var subject = new ReplaySubject<int>(0);
      var evens = new Recorder<int>();
      subject.Where(value => value % 2 == 0).Subscribe(evens);
      subject.OnNext(1);
      subject.OnNext(2);
      subject.OnNext(4);
      subject.OnCompleted();
      Assert.Equal(new[] { 2, 4 }, evens.WaitForEnd());
    }

    [Fact]
    public void SelectPassesOnEachValueMapped() {
      var subject = new ReplaySubject<int>(0);
      var doubled = new Recorder<string>();
      subject.Select(value => (value * 2).ToString()).Subscribe(doubled);
      subject.OnNext(1);
      subject.OnNext(2);
      subject.OnCompleted();
      Assert.Equal(new[] { "2", "4" }, doubled.WaitForEnd());
    }

    [Fact]
    public void SelectManyPairsEachValueWithEachItemOfItsCollection() {
      var subject = new ReplaySubject<int>(0);
      var called = new Recorder<string>();
      var query = new Recorder<string>();
      // Worked case: 2 gives "2:1" and "2:2", 0 gives an empty Range and so nothing, 1 gives
      // "1:1", and 3 gives "3:1" to "3:3". That makes six strings for this subscription. The query
      // form filters out 1, so it expects five.
      subject.SelectMany(value => Enumerable.Range(1, value), (value, item) => value + ":" + item).Subscribe(called);
      var fromQuery =
        from value in subject
        where value != 1
        from item in Enumerable.Range(1, value)
        select value + ":" + item;
      fromQuery.Subscribe(query);
      subject.OnNext(2);
      subject.OnNext(0);
      subject.OnNext(1);
      subject.OnNext(3);
      var expected = new[] { "2:1", "2:2", "1:1", "3:1", "3:2", "3:3" };
      Assert.Equal(expected, called.WaitForCount(expected.Length));
      Assert.Equal(expected.Where(pair => pair != "1:1"), query.WaitForCount(expected.Length - 1));
    }

    [Fact]
    public void MergePassesOnTheValuesOfEverySource() {
      var source = new ReplaySubject<int>(0);
      var second = new ReplaySubject<int>(0);
      var third = new ReplaySubject<int>(0);
      var received = new Recorder<int>();
      // With no extra sources the fold has nothing to add, so Merge is expected to hand back
      // source itself.
      Assert.Same(source, source.Merge());
      source.Merge(second, third).Subscribe(value => received.OnNext(value));
      source.OnNext(1);
      second.OnNext(2);
      third.OnNext(3);
      source.OnNext(4);
      // The four values come from three separate subjects and may arrive in any order, so they are
      // sorted before comparing.
      var values = received.WaitForCount(4);
      values.Sort();
      Assert.Equal(new[] { 1, 2, 3, 4 }, values);
    }
  }
}
